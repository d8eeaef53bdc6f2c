namespace UIOverhaul.Products
{
    public static class FiltersCache
    {
        /// <summary>The age group's name from the loaded catalog; "" when unknown.</summary>
        public static string AgeName(int id)
        {
            if (!ProductCache.Exists) return "";
            foreach (var age in ProductCache.Instance.Ages)
                if (age.id == id) return age.name ?? "";
            return "";
        }
    }
}
