/*
 * Defines the ground material kinds and gives each built-in kind a material asset that carries its
 * fill colour. The assets are created in code on the first GetAsset call and reused after that.
 */
using System.Collections.Generic;
using UnityEngine;

namespace UIOverhaul.GroundArea
{
    public enum GroundMaterialType
    {
        Grass,
        Sand,
        Rubber,
        Woodchips,
        Custom
    }

    public class GroundMaterialAsset : ScriptableObject
    {
        public Color FillColor;
    }

    public static class GroundMaterialDefs
    {
        private static Dictionary<GroundMaterialType, GroundMaterialAsset> _assets;

        /// <summary>The material's asset; null for a material that has none (Custom).</summary>
        public static GroundMaterialAsset GetAsset(GroundMaterialType type)
        {
            if (_assets == null)
            {
                _assets = new Dictionary<GroundMaterialType, GroundMaterialAsset>
                {
                    [GroundMaterialType.Grass] = Asset(new Color(0.36f, 0.62f, 0.27f)),
                    [GroundMaterialType.Sand] = Asset(new Color(0.87f, 0.78f, 0.55f)),
                    [GroundMaterialType.Rubber] = Asset(new Color(0.75f, 0.25f, 0.2f)),
                    [GroundMaterialType.Woodchips] = Asset(new Color(0.55f, 0.38f, 0.22f))
                };
            }
            // Custom has no entry, so GetAsset(Custom) returns null, as does an integer cast to
            // the enum that is outside its values; GetAsset(Sand) returns the asset whose
            // FillColor is (0.87, 0.78, 0.55).
            return _assets.TryGetValue(type, out var asset) ? asset : null;
        }

        private static GroundMaterialAsset Asset(Color fill)
        {
            var asset = ScriptableObject.CreateInstance<GroundMaterialAsset>();
            asset.FillColor = fill;
            return asset;
        }
    }
}
