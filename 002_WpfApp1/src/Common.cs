namespace WpfApp1 { public class Common { } }
