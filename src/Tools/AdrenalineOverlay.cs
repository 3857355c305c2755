/*
 * Removes the overlay and then this component on the first physics step where Body lacks the
 * adrenaline buff.
 */
using UnityEngine;
using RoR2;

namespace CalraTec.Tools
{
    internal class AdrenalineOverlay : MonoBehaviour
    {
        public CharacterBody Body;
        public TemporaryOverlay Overlay;
		public void FixedUpdate()
		{
			if (!Body.HasBuff(FMCBase.adrenaline))
			{
				Destroy(Overlay);
				Destroy(this);
			}
		}
    }
}
