/*
 * Plays sound effects and music from clip arrays indexed by the Sound and Music enums, and sets
 * mixer volumes. Value 0 of each enum is None and has no clip, so value i reads array slot i - 1,
 * and the arrays must list their clips in enum order. One-shot effects go through soundSource,
 * positional or delayed effects go through a source the caller passes, and music goes through
 * musicSource. Volumes are static, so they outlive this object and are reapplied to the mixer in
 * Start.
 */
using UnityEngine;
using UnityEngine.Audio;

public class SoundManager : MonoBehaviour
{
	public enum Sound
	{
		None,		// 0
		Coins,
		Dust,
		RuneUpgrade,
		SmithAnvil,
		SmithGrind,
		SmithTable,
		MoveItem,
		QuestCollect,
		ChangeGuild,
		PromoteRank,
		ChangeAbility,
		OpenChest,
		PlayerMelee,
		OtherMelee,
		BoltShot,
		BoltHit,
		FlipItems,
		CampFire,
		Potion,
		Heal,
		BuffUp,
		Summon,
		PelletShot,
		PelletHit,
		Digging,
		PlayerSwipe,
		FireBall,
		IceBall,
		PoisonBall,
		ElectBall,
		Charge,
		KnockBack,
		Eruption,
		AnimalCarve,
		Harpoon,
		PlayerDeath,
		TrashItem
	};

	public enum Music
	{
		None,				// 0
		Town,
		GoldMine,
		Labyrinth,
		RoyalExplore,
		RoyalFight,
		Meadow,
		Beach,
		Barren,
		Rocky,
		Frozen,
		Poison,
		Lava,
		Earth,
		Fire,
		Ice,
		Undead,
		Chromatic,
		Spare1,
		Spare2
	};

	public static float soundVolume = 0.75f;
	public static float musicVolume = 0.75f;

	public AudioMixer mixer;
	public AudioSource soundSource;
	public AudioSource musicSource;
	public AudioSource soundPrefab3D;

	[HideInInspector]
	public AudioClip[] soundClips;
	[HideInInspector]
	public AudioClip[] musicClips;

	Music currMusic = Music.None;

	void Start ()
	{
		SetSoundVolume(soundVolume);
		SetMusicVolume(musicVolume);
	}

	public void SetSoundVolume(float vol)
	{
		soundVolume = vol;
		mixer.SetFloat("SoundVolume", VolToDB(soundVolume));
	}

	public void SetMusicVolume(float vol)
	{
		musicVolume = vol;
		mixer.SetFloat("MusicVolume", VolToDB(musicVolume));
	}

	// Convert 25% to -30, 75% to 0, 100% to 15 dB; below 7% is muted at -200 dB
	float VolToDB(float vol)
	{
		// At 0.07 the line gives -40.8 dB, and anything lower jumps straight to -200.
		return vol >= 0.07f ? (vol - 0.75f) * 60 : -200;
	}

	public float PlaySound(Sound sound)
	{
		// For example, Coins, with value 1, reads soundClips[0].
		AudioClip clip = sound != Sound.None ? soundClips[(int) sound - 1] : null;

		if (clip != null)
		{
			try
			{
				soundSource.PlayOneShot(clip);
			}
			catch (System.Exception e)
			{
				print("Sound failure: " + e);
			}
		}

		// Returns the clip length in seconds, or 0 for None or an empty slot.
		return clip != null ? clip.length : 0;
	}

	public float PlaySound3D(AudioSource source, Sound sound)
	{
		if (source == null)
		{
			return 0;
		}
		AudioClip clip = sound != Sound.None ? soundClips[(int) sound - 1] : null;
		// The clip is assigned even when it is null, so passing None stops and clears the caller's
		// source.
		source.clip = clip;

		try
		{
			if (clip != null)
			{
				source.Play();
			}
			else
			{
				source.Stop();
			}
		}
		catch (System.Exception e)
		{
			print("Sound failure: " + e);
		}

		return clip != null ? clip.length : 0;
	}

	public float PlaySoundDelayed(AudioSource source, Sound sound, float delay)
	{
		if (source == null)
		{
			return 0;
		}
		AudioClip clip = sound != Sound.None ? soundClips[(int) sound - 1] : null;
		// Unlike PlaySound3D, a None sound clears the source's clip without calling Stop.
		source.clip = clip;

		if (clip != null)
		{
			try
			{
				// A delay of zero or less plays the clip at once.
				if (delay > 0)
				{
					source.PlayDelayed(delay);
				}
				else
				{
					source.Play();
				}
			}
			catch (System.Exception e)
			{
				print("Sound failure: " + e);
			}
		}

		return clip != null ? clip.length : 0;
	}

	public void SelectMusic(Music music)
	{
		// Selecting the track that is already playing returns here, so it does not restart from
		// the beginning.
		if (music == currMusic)
		{
			return;
		}

		AudioClip clip = music != Music.None ? musicClips[(int) music - 1] : null;
		musicSource.clip = clip;

		try
		{
			if (clip != null)
			{
				musicSource.Play();
			}
			else
			{
				musicSource.Stop();
			}
		}
		catch (System.Exception e)
		{
			print("Music failure: " + e);
		}

		// currMusic is updated even when playback threw, so repeating the same request does not
		// retry it.
		currMusic = music;
	}
}
