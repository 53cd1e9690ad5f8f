/*
 * These tests check BodyFit's choice of model and the rules in JewelryDef and BuiltPiece, without
 * going through the plugin's jobs.
 */
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Bootstrap;
using UnityEngine;
using Xunit;

// The stand-in game is one world per process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Jewelry.Tests;

public class RuleTests
{
    [Fact]
    public void BodyFitShowsTheBodyShapesModelAndTakesUpAChangeAtTheNextCheck()
    {
        // BodyFit keeps a static _feminineFigure cache. The test clears it at the start, again
        // after the fake plugin is registered, and in the finally block, so each case recomputes
        // it and later tests find it empty.
        FieldInfo cache = typeof(BodyFit).GetField("_feminineFigure", BindingFlags.NonPublic | BindingFlags.Static);
        cache.SetValue(null, null);
        VisEquipment body = new GameObject("body").AddComponent<VisEquipment>();
        // Each piece is built inactive, with its model children in place, before BodyFit is added.
        // Awake therefore runs alone, and OnEnable follows only when SetActive(true) brings the
        // piece into the active hierarchy.
        BodyFit Wear(params string[] models)
        {
            GameObject piece = new("piece");
            piece.SetActive(false);
            piece.transform.SetParent(body.transform, false);
            foreach (string model in models)
            {
                new GameObject(model).transform.SetParent(piece.transform, false);
            }

            BodyFit fit = piece.AddComponent<BodyFit>();
            piece.SetActive(true);
            return fit;
        }

        string Shown(BodyFit fit)
            => string.Join(",", fit.transform.Cast<Transform>().Where(m => m.gameObject.activeSelf).Select(m => m.name));

        BodyFit full = Wear(BodyFit.Default, BodyFit.Feminine, BodyFit.Slim);
        Assert.Equal("model", Shown(full));
        body.SetModel(1);
        // After 0.5 s the old model is still shown. After 0.6 s more, 1.1 s in total, "model_F" is
        // shown, so the change of body is taken up at a later check and not straight away.
        Game.Run(0.5f);
        Assert.Equal("model", Shown(full));
        Game.Run(0.6f);
        Assert.Equal("model_F", Shown(full));
        // A piece that has only the default model keeps showing it on body 1.
        Assert.Equal("model", Shown(Wear(BodyFit.Default)));

        // Registering a PluginInfo under this GUID is what makes the new BodyFit show "model_FF".
        Chainloader.PluginInfos["com.lanbevio.valheim.femininefigure"] = new PluginInfo();
        cache.SetValue(null, null);
        try
        {
            Assert.Equal("model_FF", Shown(Wear(BodyFit.Default, BodyFit.Feminine, BodyFit.Slim)));
        }
        finally
        {
            Chainloader.PluginInfos.Remove("com.lanbevio.valheim.femininefigure");
            cache.SetValue(null, null);
        }
    }

    [Fact]
    public void JointsTokensAndTheBuiltDistanceFollowTheDefs()
    {
        Assert.Equal("LeftHandRing1", JewelryDef.DefaultJoint(JewelryKind.Ring));
        Assert.Equal("Spine2", JewelryDef.DefaultJoint(JewelryKind.Necklace));
        Assert.Equal("Head", JewelryDef.DefaultJoint(JewelryKind.Earrings));
        JewelryDef collar = JewelryDefs.All.Single(def => def.Id == "SkaWovenCollar");
        Assert.Equal("Neck", collar.JointName);
        Assert.Equal("Spine2", JewelryDefs.All.Single(def => def.Id == "SkaHeartNecklace").JointName);
        Assert.Equal("item_skawovencollar", collar.NameToken);
        Assert.Equal("item_skawovencollar_description", collar.DescriptionToken);

        BuiltPiece piece = new() { JointPosition = new Vector3(0, 1, 0) };
        piece.ModelCentres[BodyFit.Default] = new Vector3(0, 1.5f, 0);
        piece.ModelCentres[BodyFit.Feminine] = new Vector3(0, 1.25f, 0);
        // The Feminine centre's height of 1.25 minus the joint's 1 gives 0.25. Slim has no centre
        // recorded, and the expected 0.5 equals the Default centre's 1.5 minus 1.
        Assert.Equal(0.25f, piece.CentreFromJoint(BodyFit.Feminine), 4);
        Assert.Equal(0.5f, piece.CentreFromJoint(BodyFit.Slim), 4);
    }
}
