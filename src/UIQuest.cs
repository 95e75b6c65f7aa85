/*
 * Runs a two-stage timed quest panel. SetEnabled(true) shows it at stage 0, and Update then
 * advances one stage per second. Entering stage 1 delivers 100 standard currency, and entering
 * stage 2 disables the quest. Once inactive, the pivot slides the panel out and Update deactivates
 * its object after 1 s.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIQuest : MonoBehaviour {

	public bool IsActive = false;

	private int stageId;

	private float activeTime = -1.0f;
	private float stageIdTime;

	public float TimeSinceActive {
		get { return Time.time - this.activeTime; }
	}

	public float TimeSinceStage {
		get { return Time.time - this.stageIdTime; }
	}

	public void SetEnabled(bool enable) {
		if ( IsActive == enable ) {
			return;
		}
		IsActive = enable;
		this.activeTime = Time.time;
		if ( IsActive ) {
			base.gameObject.SetActive(true);
			this.stageId = 0;
			this.stageIdTime = Time.time;
		} else {
			// OnComplete
			SetStageId(1);
		}
	}

	public void Update() {
		if ( !IsActive ) {
			if ( TimeSinceActive > 1.0f ) {
				base.gameObject.SetActive(false);
			}
			return;
		}

		// Stage Control
		if ( IsActive ) {
			if ( this.stageId == 0 && TimeSinceStage > 1.0f ) {
				SetNextStage();
			}
			if ( this.stageId == 1 && TimeSinceStage > 1.0f ) {
				SetNextStage();
			}
		}
	}

	public void LateUpdate() {
		// Animate
		RectTransform rt = (RectTransform)this.transform;
		Vector2 p = rt.pivot;
		// While active, pivot y rises from 0 to 1 over 0.5 s; while inactive, it falls from 1 to 0
		// over 0.3 s.
		p.y = !IsActive ? Mathf.InverseLerp(0.3f, 0.0f, TimeSinceActive) : Mathf.InverseLerp(0.0f, 0.5f, TimeSinceActive);
		rt.pivot = p;
	}

	private void SetNextStage() {
		SetStageId(this.stageId + 1);
	}

	private void SetStageId(int _stageId) {
		if ( this.stageId == _stageId ) {
			return;
		}

		// On
		if ( IsPassing(this.stageId, _stageId, 1) ) {
			Singleton<Game>.Instance.Deliver(new Game.ResourceDelivery(new ResourceSet(Currency.Standard, 100.0f), -1, 0.0f), true);
		}

		if ( IsPassing(this.stageId, _stageId, 2) ) {
			// Reached while stageId still holds the old value, so SetEnabled's own SetStageId(1)
			// returns at once. A disable from stage 0 by other code instead passes stage 1 and
			// delivers the reward.
			SetEnabled(false);
		}
		this.stageId = _stageId;
		this.stageIdTime = Time.time;
	}

	private bool IsPassing(int osid, int nsid, int sid) {
		return osid < sid && nsid >= sid;
	}

}
