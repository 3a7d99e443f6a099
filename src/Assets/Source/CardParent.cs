/*
 * Holds scene references for the visual parts of one card: front and back, the back-side counters,
 * edge particles, god rays, highlight, confetti canvas, badge, mask, trail and reveal glow. These
 * are assigned in the Inspector. The class has no behaviour of its own; other code reads these
 * fields to animate the card.
 */
using UnityEngine;
using UnityEngine.UI;

using Copper;
using Copper.Utils;

public class CardParent : MonoBehaviour {
	public Transform Card;
	public Transform CardBackSide;
	public Transform CardBackCounter;
	
	public Transform EdgeParticlesParent;
	public ParticleSystem EdgeParticlesFlyOut;
	public ParticleSystem EdgeParticlesFlyOutRare;
	public ParticleSystem EdgeParticlesParentEdgeParticles;
	public ParticleSystem GodRays;
	
	public MeshRenderer CardHighlight;
	public GameObject CardConfettiCanvas;
	public Image CardBadgeBadgeIcon;
	public Text CardBadgeBadgeText;
	
	public Text CardBackCounterCardCounterPackCounter;
	public Text CardBackCounterCardCounterPackCounterLabel;
	
	public Text CardBackCounterCardCounterCardCounter;
	public Text CardBackCounterCardCounterCardCounterLabel;
	public GameObject CardBackCounterCardCounter;
	public Image CardBackCounterCardCounterBackImage;
	
	public Image CardMask;
	
	public Transform Trail;
	
	public Transform CardGlowReveal;
}
