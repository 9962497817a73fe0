namespace WpfApp1 { public class Texture { } }
