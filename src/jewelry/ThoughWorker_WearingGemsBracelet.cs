/*
 * Reports the thought as active at stage 0 while the pawn wears any apparel whose def name is one
 * of four gem bracelets, and inactive otherwise.
 */
using Verse;
using RimWorld;

namespace jewelry
{
    public class ThoughWorker_WearingGemsBracelet : ThoughtWorker
    {
        protected override ThoughtState CurrentStateInternal(Pawn p)
        {
            var apparel = p.apparel.WornApparel;
            for (var i = 0; i < apparel.Count; i++)
            {
                if (apparel[i].def.defName == "Jewelry_DiamondBracelet"
                    || apparel[i].def.defName == "Jewelry_JadeBracelet"
                    || apparel[i].def.defName == "Jewelry_RubyBracelet"
                    || apparel[i].def.defName == "Jewelry_SapphireBracelet")
                {
                    // Stops at the first match, so wearing several listed bracelets still gives
                    // one stage.
                    return ThoughtState.ActiveAtStage(0);
                }
            }
            return ThoughtState.Inactive;
        }
    }
}
