namespace GooseCap.Properties
{
    // The print button image of the point editor's print preview (a blank placeholder).
    internal static class Resources
    {
        private static readonly System.Resources.ResourceManager ResourceMan =
            new System.Resources.ResourceManager("GooseCap.Properties.Resources", typeof(Resources).Assembly);

        internal static System.Drawing.Bitmap PrintPng2
        {
            get { return (System.Drawing.Bitmap)ResourceMan.GetObject("PrintPng2"); }
        }
    }
}
