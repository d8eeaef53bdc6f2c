/*
 * An undoable move, rotation or scaling of several transforms, which keeps each target's position,
 * rotation and scale from before and after in two snapshot arrays. Execute or Undo writes one
 * array back and then has SafezoneManager recheck collisions. IsNoOp pairs the entries by index
 * without looking at Target, so both arrays must list the same targets in the same order; arrays
 * of different length never count as a no-op.
 */
using UIOverhaul.Safezone;
using UnityEngine;

namespace UIOverhaul.Commands
{
    public class TransformCommand : ICommand
    {
        public struct Snapshot
        {
            public Transform Target;
            public Vector3 Position;
            public Quaternion Rotation;
            public Vector3 Scale;
        }

        private readonly Snapshot[] _before;
        private readonly Snapshot[] _after;

        public TransformCommand(Snapshot[] before, Snapshot[] after)
        {
            _before = before;
            _after = after;
        }

        /// <summary>True when every target ends where it started.</summary>
        public bool IsNoOp()
        {
            if (_before.Length != _after.Length) return false;
            for (int i = 0; i < _before.Length; i++)
            {
                if (_before[i].Position != _after[i].Position || _before[i].Rotation != _after[i].Rotation
                    || _before[i].Scale != _after[i].Scale)
                    return false;
            }
            return true;
        }

        public void Execute() => Apply(_after);

        public void Undo() => Apply(_before);

        private static void Apply(Snapshot[] snapshots)
        {
            foreach (var snap in snapshots)
            {
                // A target destroyed since the snapshot compares equal to null and is skipped, so
                // the remaining targets are still restored.
                if (snap.Target == null) continue;
                snap.Target.position = snap.Position;
                snap.Target.rotation = snap.Rotation;
                snap.Target.localScale = snap.Scale;
            }
            SafezoneManager.Instance.RecheckCollisions();
        }
    }
}
