using System;
using System.Collections.Generic;
using Ralsalor.SceneBuilder.Core;
using UIOverhaul.Products;

namespace UIOverhaul.Safezone
{
    /// <summary>
    /// Finds the placed products whose safety zones overlap another's. A zone is the product's
    /// lenght x width centred on the object, grown evenly on every side until its area is the
    /// product's security_area, turned by the object's yaw. An object without catalog dimensions
    /// (a decorative) has no zone.
    /// </summary>
    public class SafezoneManager : Singleton<SafezoneManager>
    {
        private readonly HashSet<SceneObject> _colliding = new HashSet<SceneObject>();

        public bool IsColliding(SceneObject obj) => _colliding.Contains(obj);

        protected override void Awake()
        {
            base.Awake();
            SceneObjectRegistry.OnChanged += RecheckCollisions;
            ProductCache.Instance.OnLoaded += RecheckCollisions;
        }

        protected override void OnDestroy()
        {
            SceneObjectRegistry.OnChanged -= RecheckCollisions;
            if (ProductCache.Exists) ProductCache.Instance.OnLoaded -= RecheckCollisions;
            base.OnDestroy();
        }

        public void RecheckCollisions()
        {
            _colliding.Clear();
            var zones = new List<(SceneObject obj, (float x, float z)[] corners)>();
            foreach (var obj in SceneObjectRegistry.All)
            {
                var corners = Zone(obj);
                if (corners != null) zones.Add((obj, corners));
            }
            for (int i = 0; i < zones.Count; i++)
                for (int j = i + 1; j < zones.Count; j++)
                    if (Overlap(zones[i].corners, zones[j].corners))
                    {
                        _colliding.Add(zones[i].obj);
                        _colliding.Add(zones[j].obj);
                    }
        }

        /// <summary>The zone's corners on the ground (x, z), in order around it; null when none.</summary>
        private static (float x, float z)[] Zone(SceneObject obj)
        {
            var product = ProductCache.Instance.FindByCode(obj.ProductCode);
            if (product == null || !ProductFormat.TryParseNumber(product.lenght, out float l)
                || !ProductFormat.TryParseNumber(product.width, out float w) || l <= 0 || w <= 0)
                return null;
            if (ProductFormat.TryParseNumber(product.security_area, out float area) && area > l * w)
            {
                // The margin d on every side solves (l + 2d)(w + 2d) = area.
                float d = (-(l + w) + MathF.Sqrt((l + w) * (l + w) + 4 * (area - l * w))) / 4;
                l += 2 * d;
                w += 2 * d;
            }
            // A positive yaw turns the object's x axis towards -z, as in Unity.
            float yaw = obj.transform.eulerAngles.y * MathF.PI / 180;
            float cos = MathF.Cos(yaw), sin = MathF.Sin(yaw);
            float lx = cos * l / 2, lz = -sin * l / 2, wx = sin * w / 2, wz = cos * w / 2;
            float cx = obj.transform.position.x, cz = obj.transform.position.z;
            return new[]
            {
                (cx + lx + wx, cz + lz + wz), (cx + lx - wx, cz + lz - wz),
                (cx - lx - wx, cz - lz - wz), (cx - lx + wx, cz - lz + wz)
            };
        }

        /// <summary>Separating axes: the rectangles intersect unless an edge normal of one separates them.</summary>
        private static bool Overlap((float x, float z)[] a, (float x, float z)[] b)
        {
            foreach (var rect in new[] { a, b })
            {
                for (int i = 0; i < 2; i++)
                {
                    float nx = rect[i].z - rect[i + 1].z, nz = rect[i + 1].x - rect[i].x;
                    var (aMin, aMax) = Project(a, nx, nz);
                    var (bMin, bMax) = Project(b, nx, nz);
                    float tolerance = 1e-4f * (MathF.Abs(nx) + MathF.Abs(nz));
                    if (aMax <= bMin + tolerance || bMax <= aMin + tolerance) return false;
                }
            }
            return true;
        }

        private static (float min, float max) Project((float x, float z)[] corners, float nx, float nz)
        {
            float min = float.MaxValue, max = float.MinValue;
            foreach (var c in corners)
            {
                float p = c.x * nx + c.z * nz;
                min = Math.Min(min, p);
                max = Math.Max(max, p);
            }
            return (min, max);
        }
    }
}
