/*
 * Tracks a weapon's firing cycle as a state machine driven by an external clock. UpdateWeapon must
 * be called every frame with the elapsed time; it advances an internal timer that the shot and
 * reload checks measure against. Fire spends a round and moves to Empty or WaitingForRecover, and
 * Reload starts a timed refill. The transitions made here go through SwitchState, which raises
 * StateChanged with null event args.
 */
using System;
using UnityEngine;

public class Weapon : MonoBehaviour {
	public int weaponTypeID = 0;
	public int weaponID = 0;
	public float fireRate = 10;
	public float damageMultiplier = 1.0f;
	public float weaponRange = 100;
	public int bulletsPerShoot = 1;
	public float accurracy = 1.0f;
	public float magazine = 32;
	public float capacity = 32;
	public float reloadDuration = 2f;
	public WeaponState weaponState = WeaponState.Ready;
	public event EventHandler<EventArgs> StateChanged;
	public bool recoverOnReleased = false;
	public bool autoReload = false;
	public bool unlimitedAmmo = false;
	public bool weaponEnabled = true;

	public Transform ShootOutput;
	public Transform WeaponHandle;
	public GameObject weaponModel;
	public GameObject trailPrefab;

	public string shootSoundName = string.Empty;
	public string hitSoundName = string.Empty;
	public string emptySoundName = "empty";
	public string reloadSoundName = "clipin";
	AudioObject emptySound;

	float lastShootTime = 0;

	float reloadStartTime = 0;
	
	float mSec = 0;

	public void UpdateWeapon(float msec) {
		if (!weaponEnabled)
			return;
		mSec += msec;
		switch (weaponState) {
		case WeaponState.Empty:
			if (autoReload)
				Reload();
			break;
		case WeaponState.Reloading:
			if (mSec - reloadStartTime > reloadDuration) {
				magazine = capacity;
				SwitchState(WeaponState.Ready);
			}
			break;
		case WeaponState.WaitingForRecover:
			// fireRate is in shots per second: at 10, the weapon is ready again once more than 0.1
			// s has passed since the last shot.
			if (mSec - lastShootTime > (1.0f / fireRate)) {
				SwitchState (WeaponState.Ready);
			}
			break;
		default:break;
		}
	}

	void SwitchState(WeaponState newState) {
		weaponState = newState;
		if (StateChanged != null)
			StateChanged (this, null);
	}

	public bool Fire() {
		// The empty click plays only if no earlier click is still sounding, and the shot is still
		// refused below.
		if (weaponState == WeaponState.Empty) {
			if(emptySound == null || ((emptySound != null) && (!emptySound.IsPlaying()))){
				emptySound = AudioController.Play(emptySoundName, transform);
			}
		}
		if (weaponState != WeaponState.Ready || !weaponEnabled)
			return false;
		lastShootTime = mSec;
		if (!unlimitedAmmo)
			magazine -= 1;
		// With unlimitedAmmo the magazine is not decremented, so this branch takes
		// WaitingForRecover unless the magazine is already 0.
		if (magazine == 0) {
			SwitchState(WeaponState.Empty);
		} else {
			SwitchState(WeaponState.WaitingForRecover);
		}
		return true;
	}

	public void Reload() {
		if (weaponState == WeaponState.Reloading || !weaponEnabled)
			return;
		reloadStartTime = mSec;
		AudioController.Play (reloadSoundName, transform);
		SwitchState(WeaponState.Reloading);
	}

	public void Released() {
		if (recoverOnReleased && weaponState == WeaponState.WaitingForRecover) {
			SwitchState(WeaponState.Ready);
		}
		if(weaponState == WeaponState.Empty) {
			Reload ();
		}
	}

	public enum WeaponState {
		Ready,
		WaitingForRecover,
		Empty,
		EmptyNoAmmo,
		Reloading
	}
}
