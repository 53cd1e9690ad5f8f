/*
 * Marks the thought active at stage 0 while the pawn wears any of four gem necklaces, matched by
 * exact def name, and inactive when none is worn.
 */
using Verse;
using RimWorld;

namespace jewelry
{
	public class ThoughWorker_WearingNecklace : ThoughtWorker
	{
		protected override ThoughtState CurrentStateInternal(Pawn p)
		{
            var apparel = p.apparel.WornApparel;
            for (var i = 0; i < apparel.Count; i++)
            {
                if (apparel[i].def.defName == "Jewelry_DiamondNecklace"
                    || apparel[i].def.defName == "Jewelry_RubyNecklace"
                    || apparel[i].def.defName == "Jewelry_JadeNecklace"
                    || apparel[i].def.defName == "Jewelry_SapphireNecklace")
                {
                    return ThoughtState.ActiveAtStage(0);
                }
            }
            // Reached after scanning all worn apparel without a match, including when the list is
            // empty.
            return ThoughtState.Inactive;
		}
	}
}
