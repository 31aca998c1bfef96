/*
 * Counts hits on a shootable cube and each frame eases shader crack parameters toward curve values
 * chosen by remaining health. On the last hit, it hides the mesh and collider and bursts. Bullet
 * hits arrive through BulletActivation, which ignores them while exploded. Restart brings back
 * full health and visuals, on a soft reset only if allowed. LevelInit must run before Update,
 * which uses the renderer and property block it sets up.
 */
using System;
using System.Collections;
using UnityEngine;

[LevelSerialized(typeof(BreakableCubeSerializer))]
[SelectionBase]
public class BreakableCube : BaseLevelObject, IBulletActivable, ILevelDynamic, IPreventChildSerialization, IEnvDynamic
{
	[Space]
	public AnimationCurve FractureCurve;

	public AnimationCurve DepthRangeCurve;

	public AnimationCurve DistortionCurve;

	[Space]
	[Range(0f, 1f)]
	public float EditorDisplayValue;

	[Header("Refs")]
	public GameObject Mesh;

	public GameObject ColliderRef;

	public ParticleSystem ExplosionParticle;

	public ParticleSystem ImpactParticle;

	public SoundList Sounds;

	public int StartingHitPoints = 3;

	public bool CanRespawnWithSoftReset = true;

	private bool _isActive = true;

	private Renderer _targetRenderer;

	private MaterialPropertyBlock _matPropertyBlock;

	private int ActiveHitPoints;

	private float CurveEvalValue
	{
		get
		{
			if (StartingHitPoints == 1)
			{
				return 0f;
			}
			// This maps health to 0 when full and 1 at one point left. With a start of 3, points
			// 3, 2 and 1 give 0, 0.5 and 1. A start of 1 returns 0 early to avoid dividing by
			// zero.
			return Mathf.Max(0f, 1f - (float)(ActiveHitPoints - 1) / (float)(StartingHitPoints - 1));
		}
	}

	protected override void LevelInit()
	{
		_targetRenderer = GetComponentInChildren<Renderer>(true);
		_matPropertyBlock = new MaterialPropertyBlock();
		ActiveHitPoints = StartingHitPoints;
	}

	private IEnumerator RegenHealthCoroutine()
	{
		yield return new WaitForSeconds(2f);
		ActiveHitPoints = Math.Min(StartingHitPoints, ActiveHitPoints + 1);
		StartCoroutine(RegenHealthCoroutine());
	}

	private void Update()
	{
		_targetRenderer.GetPropertyBlock(_matPropertyBlock);
		// Each property is read back from the block and moved a 15*deltaTime fraction toward its
		// target, so cracks grow over several frames. At 60 fps the fraction is 0.25.
		_matPropertyBlock.SetFloat("_BumpAmt", Mathf.Lerp(_matPropertyBlock.GetFloat("_BumpAmt"), DistortionCurve.Evaluate(CurveEvalValue), 15f * Time.deltaTime));
		_matPropertyBlock.SetFloat("_DepthRange", Mathf.Lerp(_matPropertyBlock.GetFloat("_DepthRange"), DepthRangeCurve.Evaluate(CurveEvalValue), 15f * Time.deltaTime));
		_matPropertyBlock.SetFloat("_Fracture", Mathf.Lerp(_matPropertyBlock.GetFloat("_Fracture"), FractureCurve.Evaluate(CurveEvalValue), 15f * Time.deltaTime));
		_targetRenderer.SetPropertyBlock(_matPropertyBlock);
	}

	public void BulletActivation(RayCastCollisionCustom colli)
	{
		if (_isActive)
		{
			OnHit(colli);
		}
	}

	private void OnHit(RayCastCollisionCustom colli = null)
	{
		// Points never drop below zero. Only hits that carry collision data spawn impact effects.
		ActiveHitPoints = Mathf.Max(0, ActiveHitPoints - 1);
		if (ActiveHitPoints == 0)
		{
			CubeExplode();
		}
		else if (colli != null)
		{
			Sounds["breakable_impact"]?.Play();
			// The clone sits at the first contact point, and its forward axis is turned to the
			// surface normal.
			ParticleSystem particleSystem = UnityEngine.Object.Instantiate(ImpactParticle, colli.contacts[0].point, Quaternion.FromToRotation(Vector3.forward, colli.contacts[0].normal));
			particleSystem.gameObject.SetActive(value: true);
			particleSystem.Play();
		}
	}

	private void CubeExplode()
	{
		_isActive = false;
		Sounds["breakable_explode"]?.Play();
		ColliderRef.SetActive(value: false);
		Mesh.SetActive(value: false);
		// The burst sits on the collider bounds nearest the player, so a PlayerController must
		// exist in the scene.
		ExplosionParticle.transform.position = ColliderRef.GetComponent<Collider>().ClosestPointOnBounds(UnityEngine.Object.FindObjectOfType<PlayerController>().transform.position);
		ExplosionParticle.Play();
		AchievementData.Instance.AddValue("cubes_destroyed", 1, true);
	}

	public void ForceExplode()
	{
		ActiveHitPoints = 0;
		CubeExplode();
	}

	public void Restart(bool isHardReset)
	{
		// A hard reset always reforms the cube. A soft reset does so only when
		// CanRespawnWithSoftReset is set. Update then eases the shader values back.
		if (isHardReset || CanRespawnWithSoftReset)
		{
			ActiveHitPoints = StartingHitPoints;
			Sounds["breakable_reform"]?.Play();
			ExplosionParticle.Stop(withChildren: true, ParticleSystemStopBehavior.StopEmittingAndClear);
			ColliderRef.SetActive(value: true);
			Mesh.SetActive(value: true);
			_isActive = true;
		}
	}

	private void OnValidate()
	{
		// OnValidate can run in the editor before LevelInit, so the renderer and block are created
		// here on demand to preview EditorDisplayValue.
		if (_targetRenderer == null)
		{
			_targetRenderer = GetComponentInChildren<Renderer>(true);
		}
		if (_matPropertyBlock == null)
		{
			_matPropertyBlock = new MaterialPropertyBlock();
		}
		_targetRenderer.GetPropertyBlock(_matPropertyBlock);
		_matPropertyBlock.SetFloat("_BumpAmt", DistortionCurve.Evaluate(EditorDisplayValue));
		_matPropertyBlock.SetFloat("_DepthRange", DepthRangeCurve.Evaluate(EditorDisplayValue));
		_matPropertyBlock.SetFloat("_Fracture", FractureCurve.Evaluate(EditorDisplayValue));
		_targetRenderer.SetPropertyBlock(_matPropertyBlock);
	}

	public bool GetBulletActivatedState()
	{
		return !_isActive;
	}

	public void OnEnvUpdate(EnvPack newPack)
	{
		// This swaps the cube for the new pack's prefab and copies both settings over. A null
		// result means no replacement was made.
		BreakableCube breakableCube = EnvPack.SwitchPrefabs(base.transform, newPack.BreakableCubePrefab);
		if (!(breakableCube == null))
		{
			breakableCube.StartingHitPoints = StartingHitPoints;
			breakableCube.CanRespawnWithSoftReset = CanRespawnWithSoftReset;
		}
	}
}
