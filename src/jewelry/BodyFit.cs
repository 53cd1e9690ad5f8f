using BepInEx.Bootstrap;
using UnityEngine;

namespace Jewelry;

/// <summary>
/// Shows the one body model of a worn piece that fits the character's body shape and hides the others,
/// checking again once a second.
/// </summary>
internal sealed class BodyFit : MonoBehaviour
{
    /// <summary>The model shown for body shape 0, and the default.</summary>
    public const string Default = "model";

    /// <summary>The model shown for body shape 1.</summary>
    public const string Feminine = "model_F";

    /// <summary>
    /// The model shown for body shape 1 when the Feminine Figure plugin is installed and the piece has it.
    /// </summary>
    public const string Slim = "model_FF";

    /// <summary>
    /// The GUID of the Feminine Figure plugin, looked up in the loaded plugin list.
    /// </summary>
    private const string FeminineFigureGuid = "com.lanbevio.valheim.femininefigure";
    private const float CheckSeconds = 1f;

    /// <summary>
    /// Null until the first lookup. After that the answer is kept, so a plugin that shows up later
    /// is never noticed.
    /// </summary>
    private static bool? _feminineFigure;
    private VisEquipment _equipment;
    private float _nextCheck;

    /// <summary>The model currently shown, which the tests report.</summary>
    public string Shown { get; private set; } = Default;

    internal static bool FeminineFigureInstalled
        => _feminineFigure ??= Chainloader.PluginInfos.ContainsKey(FeminineFigureGuid);

    /// <summary>
    /// Which model one worn piece shows: for body shape 1 the slim model when the Feminine Figure plugin is
    /// installed, else the feminine model, falling back to the default one when the piece lacks it.
    /// </summary>
    /// <param name="holder">The object holding the piece's models.</param>
    /// <param name="bodyShape">The body shape of the character.</param>
    /// <returns>The name of the model to show.</returns>
    public static string Pick(Transform holder, int bodyShape)
    {
        if (bodyShape != 1)
        {
            return Default;
        }

        // Transform.Find returns null when there is no such child. The slim model therefore needs
        // both the plugin and a child of that name on the piece.
        if (FeminineFigureInstalled && holder.Find(Slim))
        {
            return Slim;
        }

        return holder.Find(Feminine) ? Feminine : Default;
    }

    private void OnEnable()
    {
        Apply();
    }

    private void Update()
    {
        if (Time.unscaledTime >= _nextCheck)
        {
            Apply();
        }
    }

    private void Apply()
    {
        // Scheduled before the work, so Update runs Apply at most once per CheckSeconds. OnEnable
        // still applies at once whenever the object is re-enabled.
        _nextCheck = Time.unscaledTime + CheckSeconds;
        // This is Unity's destroyed-or-missing check. The parent lookup repeats on each check
        // until a VisEquipment is found.
        if (!_equipment)
        {
            _equipment = GetComponentInParent<VisEquipment>();
        }

        // With no VisEquipment above the piece, body shape 0 is used.
        Shown = Pick(transform, _equipment ? _equipment.GetModelIndex() : 0);
        foreach (Transform model in transform)
        {
            // Every child whose name differs from Shown is hidden, including children that are not
            // body models.
            bool wanted = model.name == Shown;
            // SetActive is called only when the state changes, so a settled piece is left alone.
            if (model.gameObject.activeSelf != wanted)
            {
                model.gameObject.SetActive(wanted);
            }
        }
    }
}
