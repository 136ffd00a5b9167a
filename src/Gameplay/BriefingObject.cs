/*
 * Makes a desk object act as a mouse-driven button for the day's briefing. Hovering plays
 * highlight animations and pressing plays a click sound. A full click opens the briefing and hides
 * the new-briefing badge.
 */
using UnityEngine;

namespace Grammarian.Gameplay {
public class BriefingObject : DimBlockedObject {
    public CanvasGameplay gameplayCanvas;
    public Transform newNotif;
    public AudioReferer clickSound;
    public AudioReferer personalCompOpen;

    private Animator m_animator;

    protected void Awake() {
        m_animator = GetComponent<Animator>();
        // The badge starts from the saved new-briefing flag.
        newNotif.gameObject.SetActive(SavegameManager.Instance.data.hasNewBriefing);
    }

    public void OnMouseEnter() {
        // The enabled check lets disabling the component switch off every mouse reaction.
        if (!enabled) return;

        m_animator.Play("Highlighted", 0, 0f);
    }

    public void OnMouseExit() {
        if (!enabled) return;

        m_animator.CrossFade("Normal", 0.15f);
    }

    public void OnMouseDown() {
        if (!enabled) return;

        clickSound?.Play();
    }

    public void OnMouseUpAsButton() {
        if (!enabled) return;

        m_animator.CrossFade("Normal", 0.15f);
        gameplayCanvas.ShowTodaysBriefing();
        personalCompOpen?.Play();
        newNotif.gameObject.SetActive(false);
    }
}
}
