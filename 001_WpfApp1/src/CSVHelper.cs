namespace WpfApp1 { public class CSVHelper { } }
