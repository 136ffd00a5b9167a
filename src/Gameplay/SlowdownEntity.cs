/*
 * Applies a temporary time slowdown. On Start it saves the clock's tick settings, applies its own
 * and shows the shared slow-motion effect. After duration seconds it destroys itself, and
 * OnDestroy restores the saved settings.
 */
using UnityEngine;
using DG.Tweening;
using Grammarian.UI;

namespace Grammarian.Gameplay {
public class SlowdownEntity : MonoBehaviour {
    public float duration;
    public float tickInSecond;
    public int minutePerTick;


    private const float M_FADEDURATION = 5f;
    private static readonly Vector3 M_STARTSCALE = Vector3.one;
    private static readonly Vector3 M_ENDSCALE = new Vector3(5f, 5f, 1f);

    private float m_tickInSecond;
    private int m_minutePerTick;
    private float m_t;
    private TimeManager m_timeManager;
    private Transform m_fx;
    private Tween m_fxTween;


    protected void Awake() {
        m_timeManager = TimeManager.GetActiveObject();
    }


    protected void Start() {
        m_t = 0f;
        m_tickInSecond = m_timeManager.TickInSecond;
        m_minutePerTick = m_timeManager.MinutePerTick;
        m_timeManager.SetTickSettings(new GameplaySettings.TimeSettings() {
            tickInSecond = tickInSecond, minutePerTick = minutePerTick
        });

        m_fx = CanvasPlayer.GetActiveObject().slowmoFX;
        m_fx.localScale = M_STARTSCALE;
        m_fx.gameObject.SetActive(true);

        // The effect grows over the final five seconds: with duration 20, the scale tween starts
        // at 15 and ends at 20.
        m_fxTween = m_fx.DOScale(M_ENDSCALE, M_FADEDURATION).SetDelay(duration - M_FADEDURATION);
    }


    protected void OnDestroy() {
        // Restoring is skipped when no time manager was found in Awake.
        if (m_timeManager != null) {
            m_fx.gameObject.SetActive(false);
            // The effect is shared, so its pending tween must not outlive this slowdown.
            m_fxTween?.Kill();

            m_timeManager.SetTickSettings(new GameplaySettings.TimeSettings() {
                tickInSecond = m_tickInSecond, minutePerTick = m_minutePerTick
            });
        }
    }


    protected void Update() {
        // duration is read each frame, so raising it on a live entity, as the slowdown item does,
        // extends its life.
        if (m_t >= duration) {
            Destroy(gameObject);
            return;
        }

        m_t += Time.deltaTime;
    }
}
}
