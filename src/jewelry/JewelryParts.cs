using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Jewelry;

/// <summary>Whether a piece sits on the head, on the chest, or on a finger.</summary>
internal enum JewelryKind
{
    /// <summary>
    /// Earrings is the value 0, so a def whose Kind was never set counts as earrings.
    /// </summary>
    Earrings,
    Necklace,
    Ring,
}

/// <summary>An item the player can wear, with its own mesh and the bone it is worn on.</summary>
internal sealed class BuiltPiece
{
    public JewelryDef Def;
    public ItemDrop.ItemData.SharedData Shared;

    /// <summary>The piece's worn visual.</summary>
    public Transform WornVisual;

    /// <summary>True once the piece was set against its bone.</summary>
    public bool Placed;

    /// <summary>The position of the joint the piece is worn on.</summary>
    public Vector3 JointPosition;

    /// <summary>The centre of its renderers, for each body model.</summary>
    public readonly Dictionary<string, Vector3> ModelCentres = [];

    /// <summary>
    /// How far the piece's centre in the given body model is from its joint, using the default model's
    /// centre when that model was not measured.
    /// </summary>
    public float CentreFromJoint(string model)
    {
        // ModelCentres must hold an entry for the default model. Otherwise, an unmeasured model
        // makes the indexer throw.
        Vector3 center = ModelCentres.TryGetValue(model, out Vector3 measured) ? measured : ModelCentres[BodyFit.Default];
        // The distance is in metres, in the same space in which JointPosition and the centres were
        // measured.
        return Vector3.Distance(center, JointPosition);
    }
}
