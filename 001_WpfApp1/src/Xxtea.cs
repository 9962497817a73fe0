namespace Xxtea { public static class XXTEA { } }
