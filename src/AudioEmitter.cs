using UnityEngine;

/// <summary>
/// Plays the AudioSource(s) on its object: at Start when m_PlayAtStart is set, or on Play. The
/// sources' own volumes are kept and scaled by SetVolumeScalar.
/// </summary>
public class AudioEmitter : MonoBehaviour
{
	public bool m_PlayAtStart = true;

	private AudioSource[] m_Sources;
	private float[] m_BaseVolumes;
	private float m_VolumeScalar = 1f;

	void Awake()
	{
		m_Sources = GetComponents<AudioSource>();
		m_BaseVolumes = new float[m_Sources.Length];
		for (int i = 0; i < m_Sources.Length; i++)
		{
			m_BaseVolumes[i] = m_Sources[i].volume;
		}
	}

	void Start()
	{
		if (m_PlayAtStart)
		{
			Play();
		}
	}

	public void SetVolumeScalar(float scalar)
	{
		m_VolumeScalar = scalar;
		for (int i = 0; i < m_Sources.Length; i++)
		{
			if (null != m_Sources[i])
			{
				m_Sources[i].volume = m_BaseVolumes[i] * m_VolumeScalar;
			}
		}
	}

	public void Play()
	{
		SetVolumeScalar(m_VolumeScalar);
		foreach (AudioSource source in m_Sources)
		{
			if (null != source)
			{
				source.Play();
			}
		}
	}

	/// <summary>
	/// Stops the sounds; with onlyLoops, one-shot sounds play out.
	/// </summary>
	public void Stop(bool onlyLoops = false)
	{
		foreach (AudioSource source in m_Sources)
		{
			if (null != source && (!onlyLoops || source.loop))
			{
				source.Stop();
			}
		}
	}

	public bool GetIsPlaying()
	{
		foreach (AudioSource source in m_Sources)
		{
			if (null != source && source.isPlaying)
			{
				return true;
			}
		}
		return false;
	}
}
