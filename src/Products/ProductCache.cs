/*
 * A singleton holding the product catalog. EnsureLoaded sends a single download of CatalogUrl; its
 * completion parses the JSON, fills the code index and Ages, then sets IsLoaded and raises
 * OnLoaded. Until then FindByCode returns null for every code, so callers check IsLoaded or wait
 * for OnLoaded.
 */
using System;
using System.Collections.Generic;
using Ralsalor.SceneBuilder.Core;
using UnityEngine;
using UnityEngine.Networking;

namespace UIOverhaul.Products
{
    /// <summary>
    /// The product catalog, downloaded once from <see cref="CatalogUrl"/>:
    /// <c>{"products":[...],"ages":[{"id":N,"name":"..."}]}</c>.
    /// </summary>
    public class ProductCache : Singleton<ProductCache>
    {
        public static string CatalogUrl = "https://products.example/catalog.json";

        [Serializable]
        internal class AgeGroup
        {
            public int id;
            public string name;
        }

        [Serializable]
        private class Catalog
        {
            public Product[] products;
            public AgeGroup[] ages;
        }

        /// <summary>
        /// Case-insensitive, so FindByCode("ab12") finds a product whose code is AB12.
        /// </summary>
        private readonly Dictionary<string, Product> _byCode = new Dictionary<string, Product>(StringComparer.OrdinalIgnoreCase);
        private UnityWebRequest _request;

        public event Action OnLoaded;

        public bool IsLoaded { get; private set; }

        internal AgeGroup[] Ages { get; private set; } = new AgeGroup[0];

        /// <summary>The product with this code, compared case-insensitively; null when absent.</summary>
        public Product FindByCode(string code) =>
            code != null && _byCode.TryGetValue(code, out var product) ? product : null;

        /// <summary>Starts the download unless the catalog is loaded or loading.</summary>
        public void EnsureLoaded()
        {
            // A request in flight or a finished load makes repeat calls return at once, so all
            // callers share one download.
            if (IsLoaded || _request != null) return;
            var request = _request = UnityWebRequest.Get(CatalogUrl);
            request.SendWebRequest().completed += _ =>
            {
                // Cleared first on every outcome; the guard above needs it null and IsLoaded false
                // before it can start anew.
                _request = null;
                Catalog catalog;
                try
                {
                    if (request.result != UnityWebRequest.Result.Success) throw new Exception(request.error);
                    catalog = JsonUtility.FromJson<Catalog>(request.downloadHandler.text);
                }
                catch (Exception e)
                {
                    // Stays not loaded, so a later EnsureLoaded tries again.
                    Debug.LogWarning("Product catalog not loaded from " + CatalogUrl + ": " + e.Message);
                    return;
                }
                // Null entries and products without a code are skipped; with a duplicate code, the
                // first one listed is kept.
                foreach (var product in catalog.products ?? new Product[0])
                    if (product?.code != null) _byCode.TryAdd(product.code, product);
                Ages = catalog.ages ?? new AgeGroup[0];
                // IsLoaded is set before OnLoaded fires, so handlers that call FindByCode see the
                // finished catalog.
                IsLoaded = true;
                OnLoaded?.Invoke();
            };
        }
    }
}
