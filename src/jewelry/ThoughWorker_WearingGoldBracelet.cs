/*
 * Marks the thought active at stage 0 while any worn apparel has the gold bracelet def name, and
 * inactive otherwise.
 */
using Verse;
using RimWorld;

namespace jewelry
{
    public class ThoughWorker_WearingGoldBracelet : ThoughtWorker
    {
        protected override ThoughtState CurrentStateInternal(Pawn p)
        {
            var apparel = p.apparel.WornApparel;
            for (var i = 0; i < apparel.Count; i++)
            {
                // Exact, case-sensitive def name comparison.
                if (apparel[i].def.defName == "Jewelry_GoldBracelet")
                {
                    return ThoughtState.ActiveAtStage(0);
                }
            }
            return ThoughtState.Inactive;
        }
    }
}
