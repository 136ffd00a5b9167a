/*
 * Sets a UI avatar's background sprite, a portrait sprite picked by gender, and a random
 * horizontal mirror. With useSeed on, the generator is reseeded from nameSeed's hash before each
 * pick, so a name gives the same avatar every time, and the earlier Random state is restored
 * afterwards.
 */
using UnityEngine;
using UnityEngine.UI;
using Grammarian;

public class AvaTest : MonoBehaviour 
{
    public AvatarAssets assets;
    public Gender gender;

    public Image avaBg;
    public Image avaPortrait;
    public string nameSeed = "Name";
    public bool useSeed;
    
    public void GenerateAvatar()
    {
        // Saved so seeded generation leaves other Random users undisturbed.
        var defaultState = Random.state;
        if (useSeed)
            Random.InitState(nameSeed.GetHashCode());

        var bg = Random.Range(0, assets.backgrounds.Length);
        avaBg.sprite = assets.backgrounds[bg];
        // Reseeding before each draw makes each pick depend only on the seed, not on how many
        // values earlier draws used.
        if (useSeed)
            Random.InitState(nameSeed.GetHashCode());

        switch(gender)
        {
            case Gender.Male:
                avaPortrait.sprite = assets.maleAvatars[Random.Range(0, assets.maleAvatars.Length)];
                break;
            case Gender.Female:
                avaPortrait.sprite = assets.femaleAvatars[Random.Range(0, assets.femaleAvatars.Length)];
                break;
            default:
                // Covers every gender value other than Male and Female.
                avaPortrait.sprite = assets.genderlessAvatars[Random.Range(0, assets.genderlessAvatars.Length)];
                break;
        }

        if (useSeed)
            Random.InitState(nameSeed.GetHashCode());

        // The int overload returns 0 to 99, so only 51 to 99 mirror the portrait: 49 outcomes out
        // of 100.
        var flip = Random.Range(0, 100);
        Vector3 scale = Vector3.one;
        if (flip > 50)
            scale.x *= -1;
        avaPortrait.transform.localScale = scale;

        if(useSeed)
            Random.state = defaultState;
    }
}
