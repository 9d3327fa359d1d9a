/*
 * Plays one pooled death effect. Init tints the splat particles with a random gradient between two
 * colours, gives the giblet renderers the supplied material and remembers the pool. Update returns
 * the object to that pool once the main particle system has finished. Init has to run before the
 * first Update.
 */
using UnityEngine;

public class PlayerDeathPFX : MonoBehaviour {
	#region VARIABLES

	#region SERIALIZED

	[SerializeField]
	private ParticleSystem pfx;
	[SerializeField]
	private ParticleSystem[] splat;
	[SerializeField]
	private ParticleSystemRenderer[] giblets;

	#endregion

	#region PIVATE


	private RecycleStack recyclePool;

	#endregion

	#endregion

	#region FONCTIONS



	public void Init (Material a_material, Color a_startColorFrom, Color a_startColorTo, RecycleStack a_recyclePool) {
		if (pfx == null || splat == null || giblets == null) {
			throw new UnityException ("Can't start death PFX '" + gameObject.name + "', not all hierachy PFX have been set in the Inspector");
		}

		for (int i = 0; i < splat.Length; i++) {
			var main = splat [i].main;
			main.startColor = new ParticleSystem.MinMaxGradient (a_startColorFrom, a_startColorTo);
		}
		for (int i = 0; i < giblets.Length; i++) {
			giblets [i].material = a_material;
		}

		recyclePool = a_recyclePool;
	}
	#endregion

	void Update () {
		if (!pfx.IsAlive ()) {
			recyclePool.Recycle (gameObject);
		}
	}
}
