namespace ScreenSnipper.Common
{
    /// <summary>
    /// A plain holder of edge values; nothing here keeps right &gt;= left or bottom &gt;= top.
    /// </summary>
    public class MyRect
    {
        public double left;
        public double top;
        public double right;
        public double bottom;
    }
}
