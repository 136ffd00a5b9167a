/*
 * Star-rating prompt whose state (session counter, last rating and never-ask flag) is stored as
 * JSON in PlayerPrefs under one key, apart from the main save. Show counts calls and opens the
 * window once enough have passed. Init, which runs once, wires hover and click handlers onto each
 * star image and both buttons. Clicking a star stores the rating and opens a confirm popup: low
 * ratings offer feedback, the others offer the store page. Each handler that hides the window
 * resets the counter, and only a good rating or the never-ask button stops future prompts.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using System;

namespace Grammarian.UI
{
  public class UIRatingWindow: MonoBehaviour
  {
    private const string RATING_DATA_KEY = 
      "grammarian.ratingdata";
    [SerializeField]
    private string m_androidRateLink;
    [SerializeField]
    private string m_iosRateLink;
    [SerializeField]
    private UIUserFeedback m_userFeedback;
    /// <summary>
    /// Ratings below this count as bad; with the default of 4, one to three stars lead to feedback
    /// and four or five lead to the store.
    /// </summary>
    [Range(1, 5)]
    [SerializeField]
    private int m_badRateTreshold=4;
    [Header("Components")]
    [SerializeField]
    private Button m_askLaterButton;
    [SerializeField]
    private Button m_neverAskButton;
    /// <summary>
    /// Number of Show calls needed before the prompt appears.
    /// </summary>
    [SerializeField]
    private int m_askAgainCount=10;
    [Header("Sounds")]
    [SerializeField]
    private AudioReferer m_rateStoreConfirmSound;
    [SerializeField]
    private AudioReferer m_badRateConfirmSound;
    [SerializeField]
    private AudioReferer m_closePopup;
    [Header("Stars")]
    [SerializeField]
    private Color m_disableStarColor = Color.gray;
    [SerializeField]
    private Color m_enableStarColor = Color.yellow;
    [SerializeField]
    private List<Image> m_images = new List<Image>();
    /// <summary>
    /// Triggers added by Init, one per star.
    /// </summary>
    private List<EventTrigger> m_events = new List<EventTrigger>();


    /// <summary>
    /// Guards Init, which both Awake and ForceShow call, so the handlers are added only once.
    /// </summary>
    private bool m_isInit = false;

    /// <summary>
    /// Counts one session a call and shows the prompt once m_askAgainCount sessions have passed,
    /// unless the player chose never to be asked or has already given a good rating.
    /// </summary>
    public void Show()
    {
      var ratingData = LoadRatingData();
      if (ratingData.isDontAskAgain || ratingData.lastRating >= m_badRateTreshold)
      {
        return;
      }
      // The counter is saved before the check, so with m_askAgainCount 10 the tenth call shows the
      // window, and later calls keep showing it until a button resets the counter to zero.
      ratingData.ratingCounter++;
      SaveRatingData(ratingData);
      if (ratingData.ratingCounter >= m_askAgainCount)
      {
        ForceShow();
      }
    }

    public void ForceShow()
    {
      Init();
      gameObject.SetActive(true);
    }

    private void Init()
    {
      if(!m_isInit)
      {
        for (int i = 0; i < m_images.Count; i++)
        {
          var img = m_images[i];
          img.color = Color.gray;
          var eventTrigger = img.gameObject.AddComponent<EventTrigger>();
          // Copies the loop index so each lambda captures its own star; capturing i would share
          // one variable across all the handlers.
          var idx = i;
          eventTrigger.triggers.Add(CreateTriggerEntry(EventTriggerType.PointerEnter,
          (bd) =>
            {
              OnPointerEnterStar(idx);
            }));
          eventTrigger.triggers.Add(CreateTriggerEntry(EventTriggerType.PointerExit,
          (bd) =>
            {
              OnPointerExitStar(idx);
            }));
          eventTrigger.triggers.Add(CreateTriggerEntry(EventTriggerType.PointerClick,
          (bd) =>
            {
              OnPointerClickStar(idx);
            }));
          m_events.Add(eventTrigger);
        }
        m_askLaterButton.onClick.AddListener(AskAgainLater);
        m_neverAskButton.onClick.AddListener(NeverAskAgain);
        m_isInit =true;
      }
    }

    private SavegameData.RatingData LoadRatingData()
    {
      var jStr = PlayerPrefs.GetString(RATING_DATA_KEY);
      try
      {
        return JsonUtility.FromJson<SavegameData.RatingData>(jStr);
      }
      catch (Exception)
      {
        // If parsing throws, default rating data is used instead.
        return SavegameData.RatingData.GetDefault();
      }
    }

    private void SaveRatingData(SavegameData.RatingData ratingData)
    {
      var jStr = JsonUtility.ToJson(ratingData);
      PlayerPrefs.SetString(RATING_DATA_KEY, jStr);
    }

    private EventTrigger.Entry CreateTriggerEntry(
      EventTriggerType type, UnityEngine.Events.UnityAction<BaseEventData> action)
    {
      var eventTriggerEvent = new EventTrigger.TriggerEvent();
      eventTriggerEvent.AddListener(action);
      return new EventTrigger.Entry()
      {
        eventID = type,
        callback = eventTriggerEvent,
      };
    }

    private void AskAgainLater()
    {
      gameObject.SetActive(false);
      var ratingData = LoadRatingData();
      ratingData.isDontAskAgain = false;
      // Resetting the counter makes Show wait another full m_askAgainCount calls.
      ratingData.ratingCounter = 0;
      SaveRatingData(ratingData);
    }

    private void NeverAskAgain()
    {
      gameObject.SetActive(false);
      var ratingData = LoadRatingData();
      ratingData.isDontAskAgain = true;
      // The counter is reset here too, although Show now returns before counting.
      ratingData.ratingCounter = 0;
      SaveRatingData(ratingData);
    }
    private void OnPointerEnterStar(int idx)
    {
      // Hovering star idx lights that star and every star before it; idx 2 colors the first three.
      for (int i = 0; i < m_images.Count; i++)
      {
        if(i <= idx)
        {
          m_images[i].color = m_enableStarColor;
        }
        else
        {
          m_images[i].color = m_disableStarColor;
        }
      }
    }

    private void OnPointerExitStar(int idx)
    {
      for(int i=0;i<m_images.Count;i++)
      {
        m_images[i].color = m_disableStarColor;
      }
    }

    private void OnBadRateFinish(WindowPopup.DialogResult result)
    {
      m_closePopup?.Play();
      switch (result)
      {
        case WindowPopup.DialogResult.Yes:
        m_userFeedback.OpenFeedback();
        break;
        case WindowPopup.DialogResult.No:
        default:
        break;
      }
      // Either answer ends by hiding the window and resetting the counter.
      AskAgainLater();
    }

    private void OnRateStoreFinish(WindowPopup.DialogResult result)
    {
      m_closePopup?.Play();
      switch (result)
      {
        case WindowPopup.DialogResult.Yes:
          // iOS players get the iOS link; every other platform gets the Android link.
          Application.OpenURL(Application.platform == RuntimePlatform.IPhonePlayer ? m_iosRateLink : m_androidRateLink);
          break;
        case WindowPopup.DialogResult.No:
        default:
          break;
      }
      AskAgainLater();
    }

    private void OnPointerClickStar(int idx)
    {
      var ratingData = LoadRatingData();
      // Stored as one to five, and saved before the popup, so it counts even if the popup is
      // answered with No.
      ratingData.lastRating = idx + 1;
      SaveRatingData(ratingData);

      var canvasPlayer = CanvasPlayer.GetActiveObject();

      // idx 2 means 3 stars, which is below the default threshold of 4, so the bad-rating popup is
      // shown.
      if (idx + 1 < m_badRateTreshold)
      {
        m_badRateConfirmSound?.Play();
        canvasPlayer.popupWindow.Show(PopupMessageAssets.Instance.badRatingConfirm,
        WindowPopup.ButtonType.YesNo,
        OnBadRateFinish
        );
      }
      else
      {
        m_rateStoreConfirmSound?.Play();
        canvasPlayer.popupWindow.Show(
          PopupMessageAssets.Instance.ratingStoreConfirm,
          WindowPopup.ButtonType.YesNo,
          OnRateStoreFinish
        );
      }
    }

    private void Awake()
    {
      Init();
    }
  }
}
