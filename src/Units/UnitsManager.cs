/*
 * A singleton holding the current unit system, which is Metric at first as the enum's first value.
 * Assigning the system already in use does nothing, and only a real change raises OnUnitsChanged
 * with the new value.
 */
using System;
using Ralsalor.SceneBuilder.Core;

namespace UIOverhaul.Units
{
    public enum UnitSystem
    {
        Metric,
        Imperial
    }

    public class UnitsManager : Singleton<UnitsManager>
    {
        private UnitSystem _current;

        public event Action<UnitSystem> OnUnitsChanged;

        /// <summary>Setting another system raises OnUnitsChanged.</summary>
        public UnitSystem Current
        {
            get => _current;
            set
            {
                if (_current == value) return;
                _current = value;
                OnUnitsChanged?.Invoke(value);
            }
        }
    }
}
