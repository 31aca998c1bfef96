/*
 * Swaps the block type of groups of CubeMaterial cubes with a fade. Each group is switched to a
 * cutout shader, its Cutout value is driven from shown to hidden, and the new type is applied;
 * then it fades back in and the registered shader is restored. The singleton caches one
 * CubeInfosList per parent Transform, keyed by instance ID. Each list holds every cube with the
 * type and shader it wanted when first registered, and resets restore that snapshot, either at
 * once or through the same fade. All display changes go through CubeMaterial.UpdateDisplayState
 * with the level's environment pack.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DynamicCubeChanger : MonoBehaviour
{
	#region Static Singleton
	private static DynamicCubeChanger _instance = null;

	/// <summary>
	/// Creates a host GameObject with this component when none exists yet; that component's Awake
	/// then assigns _instance again.
	/// </summary>
	public static DynamicCubeChanger Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new GameObject().AddComponent<DynamicCubeChanger>();
				_instance.gameObject.name = nameof(DynamicCubeChanger);
			}

			return _instance;
		}	
	}

	[Serializable]
	public class CubeInfosList
	{
		public CubeInfos[] Cubes;

		private EnvPack _env;

		/// <summary>
		/// Each FadeCubes call overwrites this, so the reset coroutines fade with whatever duration
		/// the last change used, or 0.5 before any fade.
		/// </summary>
		public float FadeDuration = 0.5f;

		public CubeInfosList(EnvPack env)
		{
			_env = env;
		}

		/// <summary>
		/// Snapshot of the type and shader a cube wanted when it was registered; ResetCubes and
		/// ResetCubeShader restore these values.
		/// </summary>
		[Serializable]
		public struct CubeInfos
		{
			public CubeMaterial Cube;
			public CubeMaterial.CubeType Type;
			public CubeMaterial.CubeShaderType Shader;

			public CubeInfos(CubeMaterial cube)
			{
				Cube = cube;
				Type = cube.CubeDisplayState.CubeTypeDesired;
				Shader = cube.CubeDisplayState.ShaderTypeDesired;
			}

			/// <summary>
			/// Cutout variant of the registered shader: Transparent maps to Transparent_Cutout, and
			/// every other shader maps to plain Cutout.
			/// </summary>
			public CubeMaterial.CubeShaderType CutoutShader
			{
				get { return Shader == CubeMaterial.CubeShaderType.Transparent ? CubeMaterial.CubeShaderType.Transparent_Cutout : CubeMaterial.CubeShaderType.Cutout; }
			}
		}

		public void RegisterCubes(Transform parent)
		{
			CubeMaterial[] cubes = parent.GetComponentsInChildren<CubeMaterial>();

			Cubes = new CubeInfos[cubes.Length];

			for (int i = 0; i < cubes.Length; i++)
			{
				Cubes[i] = new CubeInfos(cubes[i]);
			}
		}

		public void RegisterCubes(Transform[] cubes)
		{
			List<CubeInfos> infos = new List<CubeInfos>(cubes.Length);

			for (int i = 0; i < cubes.Length; i++)
			{
				if (cubes[i].TryGetComponent<CubeMaterial>(out CubeMaterial cube))
				{
					infos.Add(new CubeInfos(cube));
				}
			}

			Cubes = infos.ToArray();
		}

		public void ChangeCubesType(CubeMaterial.CubeType type)
		{
			for (int i = 0; i < Cubes.Length; i++)
			{
				ChangeCubeType(Cubes[i].Cube, type);
			}
		}

		public void SetCubesToCutout()
		{
			for (int i = 0; i < Cubes.Length; i++)
			{
				ChangeCubeShader(Cubes[i], Cubes[i].CutoutShader);
			}
		}

		public void RemoveCubesCutout()
		{
			for (int i = 0; i < Cubes.Length; i++)
			{
				ResetCubeShader(Cubes[i]);
			}
		}

		/// <summary>
		/// Drives Cutout, where 0 is fully shown and 1 fully hidden, from start to end over
		/// duration seconds. The exit check runs after the write, so the last frame writes with
		/// elapsed past duration and Lerp clamps it to the exact end value. With duration 0.25 and
		/// 0.1-second frames, it writes at 0, 0.1, 0.2 and 0.3, and the last write gives the end
		/// value.
		/// </summary>
		public IEnumerator FadeCubes(bool visible, float duration)
		{
			FadeDuration = duration;

			float startCutout = visible ? 1f : 0f;
			float endCutout = visible ? 0f : 1f;

			float elapsedTime = 0f;

			while (true)
			{
				for (int i = 0; i < Cubes.Length; i++)
				{
					Cubes[i].Cube.Cutout = Mathf.Lerp(startCutout, endCutout, elapsedTime / duration);
				}

				if (elapsedTime > duration)
				{
					break;
				}

				elapsedTime += Time.deltaTime;

				yield return null;
			}
		}

		public void ResetCubes()
		{
			for (int i = 0; i < Cubes.Length; i++)
			{
				ChangeCubeType(Cubes[i].Cube, Cubes[i].Type);
			}
		}

		public IEnumerator ResetCubesCoroutine()
		{
			for (int i = 0; i < Cubes.Length; i++)
			{
				Cubes[i].Cube.UpdateDisplayState(Cubes[i].Cube.CubeDisplayState.CubeTypeDesired, Cubes[i].CutoutShader, _env);
			}

			yield return FadeCubes(false, FadeDuration);

			ResetCubes();

			yield return FadeCubes(true, FadeDuration);

			for (int i = 0; i < Cubes.Length; i++)
			{
				ResetCubeShader(Cubes[i]);
			}
		}

		/// <summary>
		/// Keeps the cube's current desired shader, so a type change made while the cutout shader
		/// is set leaves the cutout shader in place.
		/// </summary>
		private void ChangeCubeType(CubeMaterial cube, CubeMaterial.CubeType type)
		{
			cube.UpdateDisplayState(type, cube.CubeDisplayState.ShaderTypeDesired, _env);
		}

		private void ResetCubeShader(CubeInfos cubeInfos)
		{
			ChangeCubeShader(cubeInfos, cubeInfos.Shader);
		}

		/// <summary>
		/// Keeps the cube's current desired type, so the shader can be swapped before and after a
		/// type change without undoing it.
		/// </summary>
		private void ChangeCubeShader(CubeInfos cubeInfos, CubeMaterial.CubeShaderType shader) 
		{
			cubeInfos.Cube.UpdateDisplayState(cubeInfos.Cube.CubeDisplayState.CubeTypeDesired, shader, _env);
		}
	}
	#endregion

	private Coroutine _coroutine;

	private Dictionary<int, Coroutine> _coroutines = new Dictionary<int, Coroutine>();

	private EnvPack _env;

	private Dictionary<int, CubeInfosList> _register;

	private Dictionary<int, CubeInfosList> Register
	{
		get
		{
			if (_register == null)
			{
				_register = new Dictionary<int, CubeInfosList>();
			}

			return _register;
		}
	}

	private void Awake()
	{
		// Reads the environment pack from LevelManager, so LevelManager must exist before this
		// component wakes.
		_instance = this;
		_env = LevelManager.Instance.EnvironmentPack;
	}

	public void ChangeCubesMat(Transform parent, CubeMaterial.CubeType type, float duration)
	{
		// Each fade gets half the duration, so 1 second means a 0.5-second fade out and a
		// 0.5-second fade in.
		_coroutine = StartCoroutine(UpdateCubesMat(GetCubeInfosList(parent), type, duration / 2f));
		_coroutines[parent.GetInstanceID()] = _coroutine;
	}

	public void ChangeCubesMat(Transform refTransform, Transform[] cubes, CubeMaterial.CubeType type, float duration)
	{
		_coroutine = StartCoroutine(UpdateCubesMat(GetCubeInfosList(refTransform, cubes), type, duration / 2f));
		_coroutines[refTransform.GetInstanceID()] = _coroutine;
	}

	public void ResetCubes(Transform refTransform, bool hardReset)
	{
		// Never registers here: a transform whose cubes were never changed has no list, and the
		// call does nothing.
		CubeInfosList cubeInfosList = GetCubeInfosList(refTransform, false);
		
		if (cubeInfosList != null)
		{
			if (_coroutines.TryGetValue(refTransform.GetInstanceID(), out Coroutine routine) && routine != null)
			{
				StopCoroutine(routine);
			}

			if(hardReset)
			{
				cubeInfosList.ResetCubes();
				cubeInfosList.RemoveCubesCutout();
			}
			else
			{
				StartCoroutine(ResetCubesCoroutine(cubeInfosList));
			}
		}
	}

	private IEnumerator ResetCubesCoroutine(CubeInfosList list)
	{
		list.SetCubesToCutout();

		yield return StartCoroutine(list.FadeCubes(false, list.FadeDuration));

		list.ResetCubes();

		yield return StartCoroutine(list.FadeCubes(true, list.FadeDuration));

		list.RemoveCubesCutout();
	}

	private IEnumerator UpdateCubesMat(CubeInfosList list, CubeMaterial.CubeType type, float fadeDuration = 0.5f)
	{
		list.SetCubesToCutout();

		yield return list.FadeCubes(false, fadeDuration);

		list.ChangeCubesType(type);

		yield return list.FadeCubes(true, fadeDuration);

		list.RemoveCubesCutout();
	}

	private CubeInfosList GetCubeInfosList(Transform parent, bool autoCreate = true)
	{
		// Only the first call for a transform builds its list, so later calls with another cube
		// array reuse the cubes registered then.
		int id = parent.GetInstanceID();
	
		if (Register.TryGetValue(id, out CubeInfosList element))
		{
			return element;
		}
		else if (autoCreate)
		{
			element = new CubeInfosList(_env);
			element.RegisterCubes(parent);
			Register.Add(id, element);

			return element;
		}

		return null;
	}

	private CubeInfosList GetCubeInfosList(Transform parent, Transform[] cubes, bool autoCreate = true)
	{
		int id = parent.GetInstanceID();

		if (Register.TryGetValue(id, out CubeInfosList element))
		{
			return element;
		}
		else if (autoCreate)
		{
			element = new CubeInfosList(_env);
			element.RegisterCubes(cubes);
			Register.Add(id, element);

			return element;
		}

		return null;
	}
}
