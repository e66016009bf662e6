/*
 * Base asset for a map node whose subclasses report their scene type. The background and pegboard
 * frame return the inspector override when one is set, and otherwise the value assigned at
 * runtime. Music and scene overrides are exposed through getters.
 */
using UnityEngine;

/// <summary>
/// Holds the data for what types of assets we want this map to use
/// </summary>
public abstract class MapData : ScriptableObject
{
	public GameObject backgroundOverride;
	public GameObject pegboardFrameOverride;
	private GameObject assignedBackground;
	private GameObject assignedPegboardFrame;

	[SerializeField] protected AudioClip _musicOverride;
	[SerializeField] protected string _sceneOverride;

	[Tooltip("If true, this mapdata will be repeatable.")]
	public bool ignoreRemove = false;
	public abstract SceneType GetSceneType();

	/// <summary>
	/// The setter only fills the assigned slot, so while an override exists the assigned value is
	/// stored but not returned.
	/// </summary>
	public GameObject background {
		get {
			if (backgroundOverride != null) { return backgroundOverride; }
			else return assignedBackground;
		}
		set { assignedBackground = value; }
	}

	public GameObject pegboardFrame
	{
		get {
			if (pegboardFrameOverride != null) { return pegboardFrameOverride; }
			else return assignedPegboardFrame;
		}
		set { assignedPegboardFrame = value; }
	}

	public AudioClip GetMusicOverride()
	{
		return _musicOverride;
	}

	public string GetSceneOverride()
    {
		return _sceneOverride;
    }
}
