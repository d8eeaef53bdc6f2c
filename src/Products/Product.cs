using System;

namespace UIOverhaul.Products
{
    /// <summary>
    /// A catalog product, with the catalog's JSON keys ('lenght' as the catalog spells it).
    /// Lengths are in metres, areas in square metres.
    /// </summary>
    [Serializable]
    public class Product
    {
        public string code;
        public string name;
        public string list_name;
        public string age;
        public string capacity;
        public string drop_height;
        public string security_area;
        public string lenght;
        public string width;
        public string height;
        public string featured_image;
    }
}
