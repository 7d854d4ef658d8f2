/*
 * Runs one play-through of a level scene, from the fog intro through mission tracking, an optional
 * boss, and a loot crate, then reloads the scene. Time.timeScale acts as the game's pause switch:
 * 0 behind the start screen and menus, 0.1 for slow motion around transitions, and 1 in play, so
 * UI coroutines step with unscaled or realtime waits. Rewarded video callbacks return through the
 * adsId field, which Antivirus and OnUpgrade set before showing a video; RewardResult reads it to
 * decide between reviving the player and improving the loot. Values that outlive the scene, such
 * as level, rage, fog colour and the chosen weapon with its upgrades, are written to PlayerPrefs
 * before SceneManager reloads "Game".
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using CompleteProject;
using AppodealAds;
using AppodealAds.Unity.Common;
using AppodealAds.Unity.Api;
using System;

/// <summary>
/// Start passes this instance to Appodeal.setRewardedVideoCallbacks, so the ad SDK calls the
/// onRewardedVideo methods below.
/// </summary>
public class GameController : MonoBehaviour, IRewardedVideoAdListener
{
    [Header("----------Audio")]
    public AudioClip[] zombieFx;
    public AudioClip[] bulletFx;
    public AudioClip[] music;
    public AudioSource musicSource;
    public AudioClip[] interfaceFx;
    public AudioSource uiSource;
    /// <summary>
    /// Taken from this GameObject in Start and used for the zombie roar when a boss appears.
    /// </summary>
    private AudioSource aSource;

    [Header("----------Interface")]
    public ParticleSystem menuParticles;
    public Text debugText;
    public Canvas canvas;
    public CanvasGroup bossBar;
    public Text missionText;
    public Text dayText;
    public Text[] startTexts;
    public Image missionTick;
    public Transform bulletsContainter;

    public GameObject restartButton;
    public Image restartBar;

    public GameObject cratesButton;
    public Transform[] crates;

    public GameObject loot;
    public Image weaponIcon;
    public Image rareIcon;


    public GameObject bulletImpactPrefab;

    public GameObject greenExplosion;

    public Color[] RareColors;
    public Color[] fogColors;
    public Color[] ambientColors;

    public CanvasGroup flash;

    public Image[] upgradeIcons;

    public CanvasGroup joyTutorial;

    public GameObject book;
    public GameObject menu;
    public GameObject[] zombieCards;
    public Text bookTitle;
    public Text cardDescription;
    public GameObject[] bookList;
    public GameObject[] bookButtons;
    public GameObject bookMark;
    public Slider volumeSlider;
    public Text volumeText;
    public Slider reloadSlider;
    public Text reloadText;
    public Text informationTableText;
    public Purchaser purchaser;
    public GameObject noAdsButton;
    public GameObject restoreButton;

    public Image rageBar;
    public GameObject rageButton;
    /// <summary>
    /// True only while RageProgress runs; AddRage ignores calls then and Restart does not save the
    /// rage count.
    /// </summary>
    public bool rage;
    /// <summary>
    /// Rage target, set in Start to level + 15.
    /// </summary>
    int needRage;
    /// <summary>
    /// Rage collected so far, loaded from and saved to the "Rage" key.
    /// </summary>
    int currRage;
    //-loot
    [Header("--loot")]
    public GameObject newWeaponIcon;
    public Image lootRareIcon;
    public Image lootWeaponIcon;
    public GameObject[] lootUpgrades;
    public GameObject[] lootButtons;
    public CanvasGroup[] lootGroup;
    public CanvasGroup currWeaponGroup;
    public Image currWeaponIcon;
    public Image currWeaponRareIcon;
    public GameObject[] currWeaponUpgrades;
    /// <summary>
    /// The weapon this crate offers. ExplosionCrate picks it and fills its upgrades, and
    /// UpgradeProcess and OnGrabWeapon read it afterwards, so they rely on ExplosionCrate having
    /// run first.
    /// </summary>
    Weapon dropWeapon;
    /// <summary>
    /// Index into RareColors for the offered weapon. ExplosionCrate sets it from the loot budget,
    /// UpgradeProcess raises it by one, and OnGrabWeapon saves it as "w_r".
    /// </summary>
    int rareId;


    [Header("----------Game logic")]
    public LevelGenerator levelController;
    public CameraController cameraController;
    public GameObject player;
    /// <summary>
    /// EndGame reads this list on a win and calls GetKillDamage on every entry.
    /// </summary>
    public List<GameObject> zombies = new List<GameObject>();
    public GameObject[] bosses;
    public GameObject bossHole;
    public GameObject stun;
    public GameObject antivirus;
    /// <summary>
    /// Start copies this into countOfZombies; the KillAll mission counts down from there.
    /// </summary>
    public int leftBornZombies;
    public int canZombies;
    /// <summary>
    /// Shown as "infected left" for KillAll missions; UpdateMission marks the mission complete once
    /// it reads 0.
    /// </summary>
    public int countOfZombies;
    public int targets;
    /// <summary>
    /// Set once when the boss is spawned. It keeps UpdateMission from spawning a second boss and
    /// picks the boss track whenever music is restarted.
    /// </summary>
    public bool bossSpawn;
    public bool missionComplete;
    /// <summary>
    /// Set by EndGame so ambient fades that start or finish later do not switch the music away from
    /// the end track.
    /// </summary>
    public bool endGameplay;

    //-weapon container
    [Header("----------Weapon Container")]
    public Weapon[] weapons;
    //-upgrade container
    [Header("----------Upgrade Container")]
    public Upgrade[] upgrades;
    /// <summary>
    /// Starts true so the menu and zombie book cannot be opened during the intro. StartFog clears
    /// it, opening a menu sets it, and CloseMenuDelay clears it again.
    /// </summary>
    bool menuProcess = true;
    /// <summary>
    /// True while a card is moving; OpenZombieCard and OnChangeCards ignore input until it clears.
    /// </summary>
    bool cardProcess;
    /// <summary>
    /// Toggled by ShowCurrWeapon. Update cross-fades the current-weapon panel against the loot
    /// panels toward this value.
    /// </summary>
    bool eqWeapons;
    /// <summary>
    /// Grid position of the card that ShowCard enlarged, used to put it back.
    /// </summary>
    Vector2 cardPosition;
    /// <summary>
    /// 0 means no rewarded video is pending, 1 means a revive (Antivirus) and 2 means a loot
    /// upgrade (OnUpgrade).
    /// </summary>
    int adsId;
    bool canAd;
    /// <summary>
    /// Counter incremented by each ChangeColorAmbient call so that only the newest fade keeps
    /// running.
    /// </summary>
    int ambientChange;

    /// <summary>
    /// Set once a rewarded video has paid out in this scene; Restart then skips the interstitial.
    /// </summary>
    bool showR;
    /// <summary>
    /// Loaded, failed, shown and finished events only report to debugText or the log; the reward is
    /// handled on close.
    /// </summary>
    public void onRewardedVideoLoaded()
    {
        debugText.text = "loaded "+adsId;
    }

    public void onRewardedVideoFailedToLoad()
    {
        print("Video failed");
    }  

    public void onRewardedVideoShown()
    {
        debugText.text = "shown "+adsId;
    }

    public void onRewardedVideoClosed(bool finished)
    {
        // A video closed before the end grants nothing, and adsId keeps its value.
        if (finished == false)
        {
            debugText.text = "closed "+adsId+" huy";
            return;
        }
        StartCoroutine(RewardResult());
        
    }
    IEnumerator RewardResult()
    {
        // The reward is applied at the end of the frame instead of inside the SDK callback.
        yield return new WaitForEndOfFrame();
        debugText.text = "closed "+adsId;
        showR = true;
        switch (adsId)
        {
            // Revive: the same steps as the free path in Antivirus, with the fight track restarted
            // for the current state. It runs in slow motion, hides the info panel, reopens the
            // HUD, stops the restart button from taking clicks, spawns the antivirus prefab at the
            // player and fades the ambient colour back to normal.
            case 1:
                Time.timeScale = .1f;
                if (bossSpawn)
                {
                    musicSource.Stop();
                    musicSource.PlayOneShot(music[1]);
                }
                else
                {
                    musicSource.Stop();
                    musicSource.PlayOneShot(music[0]);
                }
                canvas.GetComponent<Animator>().SetBool("Inf", false);
                canvas.GetComponent<Animator>().SetBool("OpenInterface", true);
                restartButton.GetComponent<CanvasGroup>().blocksRaycasts = false;
                Instantiate(antivirus, player.transform.position, antivirus.transform.rotation);
                StartCoroutine(ChangeColorAmbient(0));
                break;
            // Extra upgrade for the crate's weapon; the same steps as the free level-2 path in
            // OnUpgrade.
            case 2:
                uiSource.PlayOneShot(interfaceFx[1]);
                canvas.GetComponent<Animator>().SetTrigger("LootUpgrade");
                StartCoroutine(UpgradeProcess());
                break;
        }
        // Cleared so a later close callback without a new request matches no case.
        adsId = 0;
    }
    public void onRewardedVideoFinished(int amount, string name)
    {
        debugText.text = "finished "+adsId;
    }


    /// <summary>
    /// The FB handlers return at once on Android and otherwise at most write a log line.
    /// </summary>
    private void FBAnalitic_OnInit()
    {
        if (Application.platform==RuntimePlatform.Android)
        {
            return;
        }
        
    }

    private void FBAnalitic_OnHide(bool isUnityShown)
    {
        if (Application.platform==RuntimePlatform.Android)
        {
            return;
        }
        Debug.Log("FBAnalitic_OnHide(" + isUnityShown + ")");
    }

    public void FB_OnGameStarted()
    {
        if (Application.platform==RuntimePlatform.Android)
        {
            return;
        }
        Debug.Log("FB_OnGameStarted()");
    }

    public void FB_OnGameEnded()
    {
        if (Application.platform==RuntimePlatform.Android)
        {
            return;
        }
        Debug.Log("FB_OnGameEnded()");
    }

    void Start()
    {
        Appodeal.disableNetwork("inmobi");
        Appodeal.disableNetwork("mmedia");
        string key = "YOUR_APPODEAL_ANDROID_APP_KEY";
        // Off Android the other key is used and the restore-purchases button is shown.
        if (Application.platform!=RuntimePlatform.Android)
        {
            key = "YOUR_APPODEAL_IOS_APP_KEY";
            restoreButton.SetActive(true);
        }
        // Both ad types are requested: interstitials are shown from Restart, rewarded videos from
        // Antivirus and OnUpgrade.
        Appodeal.initialize(key,Appodeal.INTERSTITIAL | Appodeal.REWARDED_VIDEO);
        Appodeal.setRewardedVideoCallbacks(this);
        
        aSource = GetComponent<AudioSource>();

        // "fc" holds an index into fogColors. On the first run one is picked at random and saved;
        // later scenes start with the index ChangeColorFog saved at the end of the previous level.
        if (PlayerPrefs.GetInt("fc",-1)>-1)
        {
            RenderSettings.fogColor = fogColors[PlayerPrefs.GetInt("fc")];
        }
        else
        {
            int fogColorId = UnityEngine.Random.Range(0,fogColors.Length);
            RenderSettings.fogColor = fogColors[fogColorId];
            PlayerPrefs.SetInt("fc",fogColorId);
        }

        // "w_r" holds the rareId saved with the grabbed weapon; without it both rarity icons use
        // colour 0.
        if (PlayerPrefs.GetInt("w_r",-1)>-1)
        {
            rareIcon.color = RareColors[PlayerPrefs.GetInt("w_r")];
            currWeaponRareIcon.color = RareColors[PlayerPrefs.GetInt("w_r")];
        }
        else
        {
            rareIcon.color = RareColors[0];
            currWeaponRareIcon.color = RareColors[0];
        }
        // The target grows with the level. At level 5, needRage is 20, and a saved count of 12
        // fills the bar to 0.6. Image clamps fillAmount to 0..1, so a saved count at or above the
        // target shows the rage button at once.
        needRage = levelController.level+15;
        currRage = PlayerPrefs.GetInt("Rage",0);
        rageBar.fillAmount = (float)currRage/needRage;
        if (rageBar.fillAmount ==1)
        {
            rageButton.SetActive(true);
        }
        // The scene stays paused behind the start screen until OnStartGame, with fog pulled in to
        // 1.5–4 units so little of the level shows.
        Time.timeScale = 0;
        RenderSettings.fogStartDistance = 1.5f;
        RenderSettings.fogEndDistance = 4;
        countOfZombies = leftBornZombies;
        UpdateMission();
        dayText.text = "day "+levelController.level;
        startTexts[0].text = dayText.text;
        switch (levelController.gameType)
        {
            case LevelGenerator.Type.DestroyTarget:
                startTexts[1].text = "Destroy all targets";
                break;
            case LevelGenerator.Type.KillAll:
                startTexts[1].text = "Kill all enemies";
                break;
            case LevelGenerator.Type.TakePos:
                startTexts[1].text = "Turn on antidote generator";
                break;
            case LevelGenerator.Type.RepairVeh:
                startTexts[1].text = "Fix the car";
                break;
        }
        volumeSlider.value = PlayerPrefs.GetFloat("Volume",1);
        // Reload delay defaults to 0 when never saved and is handed to the player straight away.
        reloadSlider.value = PlayerPrefs.GetFloat("Reload");
        player.GetComponent<PlayerController>().reloadDelay = reloadSlider.value;
        // Loot button 3 is shown only on level 2, where OnUpgrade is free. Level 1 hides buttons 2
        // and 3, and level 2 hides buttons 0 to 2. ExplosionCrate later decides button 2 again
        // from ad availability.
        switch (levelController.level)
        {
            case 1:
                lootButtons[2].SetActive(false);
                lootButtons[3].SetActive(false);
                break;
            case 2:
                lootButtons[0].SetActive(false);
                lootButtons[1].SetActive(false);
                lootButtons[2].SetActive(false);
                lootButtons[3].SetActive(true);
                break;
            default:
                lootButtons[3].SetActive(false);
                break;
        }
        // The start animation waits 0.4 real seconds. UpdateBook colours the unlocked cards before
        // the book can be opened.
        StartCoroutine(StartDelay());
        UpdateBook();
    }

    // Update is called once per frame
    void Update()
    {
        #region book
        // Labels are refreshed only while the menu is visible: a volume of 0.75 reads "75", and a
        // reload of 1.26 reads "1.3 sec".
        if (menu.activeInHierarchy)
        {
            volumeText.text = (int)(volumeSlider.value * 100) + string.Empty ;
            reloadText.text = System.Math.Round(reloadSlider.value,1) +" sec";
        }
        if (loot.activeInHierarchy)
        {
            // The fade speed is 9 alpha per real second, about 0.11 s for a full fade. The loot
            // groups change only in frames where the current-weapon group has not yet reached its
            // target.
            if (eqWeapons && currWeaponGroup.alpha < 1)
            {
                currWeaponGroup.alpha = Mathf.MoveTowards(currWeaponGroup.alpha,1,Time.unscaledDeltaTime*9);
                for (int i = 0; i < lootGroup.Length; i++)
                {
                    lootGroup[i].alpha = Mathf.MoveTowards(lootGroup[i].alpha,0,Time.unscaledDeltaTime*9);
                }
            }
            else if (!eqWeapons && currWeaponGroup.alpha > 0)
            {
                currWeaponGroup.alpha = Mathf.MoveTowards(currWeaponGroup.alpha,0,Time.unscaledDeltaTime*9);
                for (int i = 0; i < lootGroup.Length; i++)
                {
                    lootGroup[i].alpha = Mathf.MoveTowards(lootGroup[i].alpha,1,Time.unscaledDeltaTime*9);
                }
            }
        }
        #endregion
    }

    #region game mechanic
    /// <summary>
    /// Started from the start screen. The game runs at 0.1 speed while StartFog opens the view.
    /// </summary>
    public void OnStartGame()
    {
        canvas.GetComponent<Animator>().SetBool("Start",false);
        StartCoroutine(StartFog());
        Time.timeScale = .1f;
    }

    IEnumerator StartDelay()
    {
        yield return new WaitForSecondsRealtime(.4f);
        canvas.GetComponent<Animator>().SetBool("Start",true);
    }
    /// <summary>
    /// After one real second the menu particles stop looping and the HUD opens. The fog start is
    /// then pushed from 1.5 to 15 at 6 units per real second, about 2.25 s, with the end distance
    /// held at twice the start.
    /// </summary>
    IEnumerator StartFog()
    {
        yield return new WaitForSecondsRealtime(1f);
        var main = menuParticles.main;
        main.loop = false;
        canvas.GetComponent<Animator>().SetBool("OpenInterface",true);
        while (RenderSettings.fogStartDistance < 15)
        {
            RenderSettings.fogStartDistance = Mathf.MoveTowards(RenderSettings.fogStartDistance,15,Time.unscaledDeltaTime*6);
            RenderSettings.fogEndDistance = RenderSettings.fogStartDistance*2;
            yield return null;
        }
        // On level 1 the game is paused again while the joystick tutorial fades in (about 0.22 s);
        // other levels go to full speed.
        if (levelController.level ==1)
        {
            Time.timeScale = 0;
            while (joyTutorial.alpha <1)
            {
                joyTutorial.alpha = Mathf.MoveTowards(joyTutorial.alpha,1,Time.unscaledDeltaTime*4.5f);
                yield return null;
            }
            canvas.GetComponent<Animator>().SetBool("JoyTutor",true);
        }
        else
        {
            Time.timeScale = 1;
        }
        // The menu and book only unlock once the intro is done.
        menuProcess = false;
        joyTutorial.blocksRaycasts = false;
        joyTutorial.interactable = false;
    }
    /// <summary>
    /// Started by EndGame. It runs slow motion while the menu particles loop again, then closes the
    /// HUD after 2 real seconds.
    /// </summary>
    IEnumerator EndFog()
    {
        Time.timeScale = .1f;
        var main = menuParticles.main;
        main.loop = true;
        menuParticles.Play();
        yield return new WaitForSecondsRealtime(2f);
        canvas.GetComponent<Animator>().SetBool("OpenInterface",false);
        // Only a surviving player gets crates: one random child of each crate transform is enabled
        // and the crate button shown.
        if (!player.GetComponent<PlayerController>().die)
        {
            for (int i = 0; i < crates.Length; i++)
            {
                crates[i].GetChild(UnityEngine.Random.Range(0,crates[i].childCount)).gameObject.SetActive(true);
            }
            cameraController.GetComponentInChildren<Animator>().SetBool("Show",true);
            cratesButton.SetActive(true);
        }
        Time.timeScale = 1;
        yield return new WaitForSecondsRealtime(1f);
        // The fog closes back to 1.5 at 10 units per real second while ChangeColorFog picks the
        // next scene's fog colour.
        StartCoroutine(ChangeColorFog());
        while (RenderSettings.fogStartDistance > 1.5f)
        {
            RenderSettings.fogStartDistance = Mathf.MoveTowards(RenderSettings.fogStartDistance,1.5f,Time.unscaledDeltaTime*10);
            RenderSettings.fogEndDistance = RenderSettings.fogStartDistance*2;
            yield return null;
        }
        
        // On death, the revive bar under restartBar's parent is hidden from level 3 on when no
        // rewarded video can be shown, because Antivirus needs one there. Levels 1 and 2 keep it,
        // as their revive is free.
        if (player.GetComponent<PlayerController>().die)
        {
            restartButton.SetActive(true);
            if (!Appodeal.canShow(Appodeal.REWARDED_VIDEO) || !Appodeal.isLoaded(Appodeal.REWARDED_VIDEO))
            {
                if (levelController.level > 2)
                {
                    restartBar.transform.parent.gameObject.SetActive(false);
                }
            }
            while (restartButton.GetComponent<CanvasGroup>().alpha < 1)
            {
                restartButton.GetComponent<CanvasGroup>().alpha = Mathf.MoveTowards(restartButton.GetComponent<CanvasGroup>().alpha,1,Time.unscaledDeltaTime*6);
                yield return null;
            }
            restartButton.GetComponent<CanvasGroup>().blocksRaycasts = true;
            if (restartBar.transform.parent.gameObject.activeInHierarchy)
            {
                // The revive bar drains at a fifth per real second, 5 s from full. The restart
                // button becomes clickable once the bar is below half, about 2.5 s in; then the
                // revive panel fades and shrinks with its alpha.
                while (restartBar.fillAmount > 0)
                {
                    restartBar.fillAmount = Mathf.MoveTowards(restartBar.fillAmount,0,Time.unscaledDeltaTime/5);
                    if (restartBar.fillAmount < .5f &&!restartButton.GetComponent<Button>().interactable)
                    {
                        restartButton.transform.GetChild(0).GetComponent<CanvasGroup>().alpha = 1;
                        restartButton.GetComponent<Button>().interactable = true;
                    }
                    yield return null;
                }
                restartBar.transform.parent.GetComponent<CanvasGroup>().blocksRaycasts = false;
                while (restartBar.transform.parent.GetComponent<CanvasGroup>().alpha > 0)
                {
                    restartBar.transform.parent.GetComponent<CanvasGroup>().alpha = Mathf.MoveTowards(restartBar.transform.parent.GetComponent<CanvasGroup>().alpha,0,Time.unscaledDeltaTime*6);
                    restartBar.transform.parent.localScale = Vector3.one*restartBar.transform.parent.GetComponent<CanvasGroup>().alpha;
                    yield return null;
                }
                
            }
            // Makes the restart button usable on every death path, including the one where the
            // revive bar was hidden and the countdown skipped.
            restartButton.transform.GetChild(0).GetComponent<CanvasGroup>().alpha = 1;
            restartButton.GetComponent<Button>().interactable = true;
        }
    }
    /// <summary>
    /// The new index is saved before the fade so the next scene opens with this colour even if the
    /// scene reloads mid-fade.
    /// </summary>
    IEnumerator ChangeColorFog()
    {
        int fogColorId = UnityEngine.Random.Range(0,fogColors.Length);
        PlayerPrefs.SetInt("fc",fogColorId);
        while (RenderSettings.fogColor != fogColors[fogColorId])
        {
            RenderSettings.fogColor = Color.Lerp(RenderSettings.fogColor,fogColors[fogColorId],Time.unscaledDeltaTime*3);
            yield return null;
        }
    }
    IEnumerator ChangeColorAmbient(int colorId)
    {
        // Callers use colour 0 for normal play, 1 when a boss spawns, 2 on death and 3 during
        // rage. A fade back to 0 during play first plays music[4], then picks the regular track
        // when it completes.
        int change = ++ambientChange;
        if (colorId == 0 && !endGameplay)
        {
            musicSource.Stop();
            musicSource.PlayOneShot(music[4]);
        }
        // The loop ends on colour equality, or when a later call takes over the fade; two fades
        // running together would hold the colour between their targets.
        while (change == ambientChange && RenderSettings.ambientLight != ambientColors[colorId])
        {
            RenderSettings.ambientLight = Color.Lerp(RenderSettings.ambientLight,ambientColors[colorId],Time.unscaledDeltaTime*4);
            yield return null;
        }
        // Ambient colour 0 is the normal state; the track picked afterwards depends on whether a
        // boss is out. A fade that was taken over picks none.
        if (change == ambientChange && colorId == 0 && !endGameplay)
        {
            if (bossSpawn)
            {
                musicSource.Stop();
                musicSource.PlayOneShot(music[1]);
            }
            else
            {
                musicSource.Stop();
                musicSource.PlayOneShot(music[0]);
            }
        }
    }
    /// <summary>
    /// Fills the mission tick in half a real second.
    /// </summary>
    IEnumerator MissionTickProgress()
    {
        while (missionTick.fillAmount < 1)
        {
            missionTick.fillAmount = Mathf.MoveTowards(missionTick.fillAmount,1,Time.unscaledDeltaTime*2);
            yield return null;
        }
    }

    /// <summary>
    /// Adds one point unless the bar is full or rage is active. With needRage 20, the 20th call
    /// fills the bar and shows the button.
    /// </summary>
    public void AddRage()
    {
        if (rageBar.fillAmount ==1 || rage)
        {
            return;
        }
        currRage++;
        rageBar.fillAmount = (float) currRage/needRage;
        if (rageBar.fillAmount == 1)
        {
            rageButton.SetActive(true);
        }
    }
    /// <summary>
    /// A dead player cannot start rage; otherwise the button hides and RageProgress runs.
    /// </summary>
    public void StartRage()
    {
        if (player.GetComponent<PlayerController>().die)
        {
            return;
        }
        rageButton.SetActive(false);
        StartCoroutine(RageProgress());
    }
    /// <summary>
    /// The animator's attack and reload speeds are set to 2 and the previous values kept for
    /// restoring. The count resets to 0, and the bar drains over 30 seconds of scaled time, so
    /// pauses and slow motion stretch it.
    /// </summary>
    IEnumerator RageProgress()
    {
        rage = true;
        float attackSpeed = player.GetComponent<Animator>().GetFloat("AttackSpeed");
        float reloadSpeed = player.GetComponent<Animator>().GetFloat("ReloadSpeed");
        player.GetComponent<Animator>().SetFloat("AttackSpeed",2);
        player.GetComponent<Animator>().SetFloat("ReloadSpeed",2);
        currRage = 0;
        StartCoroutine(ChangeColorAmbient(3));
        while (rageBar.fillAmount > 0)
        {
            rageBar.fillAmount = Mathf.MoveTowards(rageBar.fillAmount,0,Time.deltaTime/30);
            yield return null;
        }
        player.GetComponent<Animator>().SetFloat("AttackSpeed",attackSpeed);
        player.GetComponent<Animator>().SetFloat("ReloadSpeed",reloadSpeed);
        rage = false;
        StartCoroutine(ChangeColorAmbient(0));
    }

    /// <summary>
    /// Levels 1 and 2 revive for free. From level 3 the revive goes through a rewarded video with
    /// adsId 1, and RewardResult repeats these same steps once it is watched.
    /// </summary>
    public void Antivirus()
    {
        
        if (levelController.level < 3)
        {
            Time.timeScale = .1f;
            canvas.GetComponent<Animator>().SetBool("Inf", false);
            canvas.GetComponent<Animator>().SetBool("OpenInterface", true);
            restartButton.GetComponent<CanvasGroup>().blocksRaycasts = false;
            Instantiate(antivirus, player.transform.position, antivirus.transform.rotation);
            StartCoroutine(ChangeColorAmbient(0));
        }
        else
        {
            adsId = 1;
            Appodeal.show(Appodeal.REWARDED_VIDEO);
        }
    }

    /// <summary>
    /// Ignored during the intro or while a menu is already open. The music's AudioSettings
    /// component is turned off and the volume dropped to a tenth of the slider, and the no-ads
    /// button hides once its receipt exists.
    /// </summary>
    public void OnOpenMenu()
    {
        if (menuProcess)
        {
            return;
        }
        musicSource.GetComponent<AudioSettings>().enabled = false;
        musicSource.volume = volumeSlider.value/10;
        uiSource.PlayOneShot(interfaceFx[0]);
        if (purchaser.GetReceipt("btdnoads"))
        {
            noAdsButton.SetActive(false);
        }
        
        menuProcess = true;
        canvas.GetComponent<Animator>().SetBool("Menu",true);
        StartCoroutine(OpenMenu());
        // Pausing after the coroutine starts is fine because OpenMenu waits in real time.
        Time.timeScale = 0;
    }
    /// <summary>
    /// Waits for the canvas animation, then zeroes every Scaler whose bzz flag is off so its
    /// Animation grows it in; Scalers with bzz set keep their scale.
    /// </summary>
    IEnumerator OpenMenu()
    {
        yield return new WaitForSecondsRealtime(.4f);
        Scaler[] scalers = menu.GetComponentsInChildren<Scaler>();
        foreach (var scaler in scalers)
        {
            if (!scaler.bzz)
            {
                scaler.transform.localScale = Vector3.zero;
            }
        }
        menu.SetActive(true);
        foreach (var scaler in scalers)
        {
            scaler.Animation();
        }
    }
    /// <summary>
    /// Regular cards below index Length-9 turn white when "ZBook" is at least their index, so card
    /// 0 is always lit since the key defaults to 0. Boss cards from index 9 turn white when "BBook"
    /// exceeds index-9: with BBook 2, cards 9 and 10 are lit.
    /// </summary>
    public void UpdateBook()
    {
        for (int i = 0; i < zombieCards.Length-9; i++)
        {
            if (PlayerPrefs.GetInt("ZBook")>=i)
            {
                zombieCards[i].transform.GetChild(0).GetChild(0).GetComponent<Image>().color = Color.white;
            }
        }
        for (int i = 9; i < zombieCards.Length; i++)
        {
            if (PlayerPrefs.GetInt("BBook") > i-9)
            {
                zombieCards[i].transform.GetChild(0).GetChild(0).GetComponent<Image>().color = Color.white;
            }
        }
    }
    /// <summary>
    /// Same gating and audio ducking as OnOpenMenu, but it opens the book.
    /// </summary>
    public void OnOpenZombieBook()
    {
        if (menuProcess)
        {
            return;
        }
        musicSource.GetComponent<AudioSettings>().enabled = false;
        musicSource.volume = volumeSlider.value/10;
        uiSource.PlayOneShot(interfaceFx[0]);
        
        menuProcess = true;
        canvas.GetComponent<Animator>().SetBool("Menu",true);
        StartCoroutine(OpenBook());
        Time.timeScale = 0;
    }
    /// <summary>
    /// A card at scale 1 is resting in the grid and is enlarged; any other scale means it is shown,
    /// so it is put back.
    /// </summary>
    public void OpenZombieCard(int cardId)
    {
        if (!cardProcess)
        {
            if (zombieCards[cardId].GetComponent<RectTransform>().localScale.x ==1)
            {
                StartCoroutine(ShowCard(cardId));
            }
            else
            {
                StartCoroutine(HideCard(cardId));
            }
            
        }
    }
    /// <summary>
    /// boss true asks for list 1 and false for list 0; a request for the list already shown, or one
    /// made while a card moves, is ignored. Any enlarged card snaps back to cardPosition before
    /// both lists and both button outlines flip, which keeps exactly one of them on when one
    /// started on.
    /// </summary>
    public void OnChangeCards(bool boss)
    {
        if (boss && bookList[1].activeInHierarchy)
        {
            return;
        }
        if (!boss && bookList[0].activeInHierarchy)
        {
            return;
        }
        if (cardProcess)
        {
            return;
        }
        
        cardDescription.text = string.Empty;
        for (int i = 0; i < zombieCards.Length; i++)
        {
            if (zombieCards[i].GetComponent<RectTransform>().localScale.x > 1)
            {
                zombieCards[i].GetComponent<RectTransform>().localScale = Vector3.one;
                zombieCards[i].GetComponent<RectTransform>().anchoredPosition = cardPosition;
                zombieCards[i].GetComponent<RectTransform>().eulerAngles = Vector3.zero;
            }
        }
        bookList[0].SetActive(!bookList[0].activeInHierarchy);
        bookList[1].SetActive(!bookList[1].activeInHierarchy);
        bookButtons[0].GetComponent<Outline>().enabled = !bookButtons[0].GetComponent<Outline>().enabled;
        bookButtons[1].GetComponent<Outline>().enabled = !bookButtons[1].GetComponent<Outline>().enabled;
        for (int i = 0; i < zombieCards.Length; i++)
        {
            if (zombieCards[i].activeInHierarchy)
            {
                zombieCards[i].GetComponent<Scaler>().Animation();
            }
        }
    }
    IEnumerator ShowCard(int id)
    {
        cardProcess = true;
        // Grid layout is switched off so it does not snap the moving card back; HideCard switches
        // it on again after the card returns to cardPosition.
        bookList[0].GetComponent<GridLayoutGroup>().enabled = false;
        bookList[1].GetComponent<GridLayoutGroup>().enabled = false;
        // Saved before the move so HideCard, OnChangeCards and OnCloseMenu can return the card.
        cardPosition = zombieCards[id].GetComponent<RectTransform>().anchoredPosition;
        for (int i = 0; i < zombieCards.Length; i++)
        {
            if (i != id)
            {
                if (zombieCards[i].activeInHierarchy)
                {
                    zombieCards[i].GetComponent<Scaler>().AnimationToZero();
                }
            }
        }
        // The card moves to a fixed spot at 3x scale; cardPosition keeps its grid position so it
        // can be returned later.
        while (zombieCards[id].GetComponent<RectTransform>().anchoredPosition != new Vector2(200,-280) || zombieCards[id].GetComponent<RectTransform>().localScale != Vector3.one*3)
        {
            zombieCards[id].GetComponent<RectTransform>().anchoredPosition = Vector2.MoveTowards(zombieCards[id].GetComponent<RectTransform>().anchoredPosition,new Vector2(200,-280),Time.unscaledDeltaTime*1400);  
            zombieCards[id].GetComponent<RectTransform>().localScale = Vector3.MoveTowards(zombieCards[id].GetComponent<RectTransform>().localScale,Vector3.one*3,Time.unscaledDeltaTime*20);
            zombieCards[id].GetComponent<RectTransform>().eulerAngles = Vector3.RotateTowards(zombieCards[id].GetComponent<RectTransform>().eulerAngles,new Vector3(0,0,2),Time.unscaledDeltaTime*3,1);
            yield return null;
        }
        // The text comes from the card's child 1 and is replaced for locked cards. A regular card
        // is locked when "ZBook" is below its id and the id is under 7. A boss card is locked when
        // "BBook" is below id-8 and the id is under 13; for example, card 10 with BBook 1 gives 1
        // < 2, so it is locked.
        cardDescription.text = zombieCards[id].transform.GetChild(1).GetComponent<Text>().text;
        cardDescription.GetComponent<Scaler>().Animation();
        if (bookList[0].activeInHierarchy)
        {
            if (PlayerPrefs.GetInt("ZBook") < id)
            {
                if (id<7)
                {
                    cardDescription.text = "locked infected";
                }
            }
        }
        else if (bookList[1].activeInHierarchy)
        {
            if (PlayerPrefs.GetInt("BBook") < id-8)
            {
                if (id<13)
                {
                    cardDescription.text = "locked infected";
                }
            }
        }
        cardProcess = false;
    }
    /// <summary>
    /// Grows the other visible cards back, then returns the selected card to cardPosition at the
    /// same speeds ShowCard used. The loop waits only for position and scale, not rotation.
    /// </summary>
    IEnumerator HideCard(int id)
    {
        
        cardProcess = true;
        cardDescription.text = string.Empty;
        for (int i = 0; i < zombieCards.Length; i++)
        {
            if (i != id)
            {
                if (zombieCards[i].activeInHierarchy)
                {
                    zombieCards[i].GetComponent<Scaler>().Animation();
                }
            }
        }
        while (zombieCards[id].GetComponent<RectTransform>().anchoredPosition != cardPosition || zombieCards[id].GetComponent<RectTransform>().localScale != Vector3.one)
        {
            zombieCards[id].GetComponent<RectTransform>().anchoredPosition = Vector2.MoveTowards(zombieCards[id].GetComponent<RectTransform>().anchoredPosition,cardPosition,Time.unscaledDeltaTime*1400);  
            zombieCards[id].GetComponent<RectTransform>().localScale = Vector3.MoveTowards(zombieCards[id].GetComponent<RectTransform>().localScale,Vector3.one,Time.unscaledDeltaTime*20);
            zombieCards[id].GetComponent<RectTransform>().eulerAngles = Vector3.RotateTowards(zombieCards[id].GetComponent<RectTransform>().eulerAngles,Vector3.zero,Time.unscaledDeltaTime*3,1);
            yield return null;
        }
        bookList[0].GetComponent<GridLayoutGroup>().enabled = true;
        bookList[1].GetComponent<GridLayoutGroup>().enabled = true;
        cardProcess = false;
    }
    /// <summary>
    /// Unlike OpenMenu, every Scaler in the book starts from zero.
    /// </summary>
    IEnumerator OpenBook()
    {
        yield return new WaitForSecondsRealtime(.4f);
        Scaler[] scalers = book.GetComponentsInChildren<Scaler>();
        foreach (var scaler in scalers)
        {
            scaler.transform.localScale = Vector3.zero;
        }
        book.SetActive(true);
        foreach (var scaler in scalers)
        {
            scaler.Animation();
        }
    }
    /// <summary>
    /// Game time and the music settings return one real second after closing, and only then can a
    /// menu be opened again.
    /// </summary>
    IEnumerator CloseMenuDelay()
    {
        yield return new WaitForSecondsRealtime(1f);
        musicSource.GetComponent<AudioSettings>().enabled = true;
        Time.timeScale = 1;
        menuProcess = false;
    }
    /// <summary>
    /// Volume and reload delay are saved and applied only when the settings menu was open, not the
    /// book.
    /// </summary>
    public void OnCloseMenu()
    {
        uiSource.PlayOneShot(interfaceFx[0]);
        canvas.GetComponent<Animator>().SetBool("Menu",false);
        if (book.activeInHierarchy)
        {
            book.SetActive(false);
            cardDescription.text = string.Empty;
            for (int i = 0; i < zombieCards.Length; i++)
            {
                if (zombieCards[i].GetComponent<RectTransform>().localScale.x > 1)
                {
                    zombieCards[i].GetComponent<RectTransform>().localScale = Vector3.one;
                    zombieCards[i].GetComponent<RectTransform>().anchoredPosition = cardPosition;
                    zombieCards[i].GetComponent<RectTransform>().eulerAngles = Vector3.zero;
                }
            }
        }
        if (menu.activeInHierarchy)
        {
            PlayerPrefs.SetFloat("Reload",reloadSlider.value);
            player.GetComponent<PlayerController>().reloadDelay = reloadSlider.value;
            PlayerPrefs.SetFloat("Volume",volumeSlider.value);
            menu.SetActive(false);
        }
        StartCoroutine(CloseMenuDelay());
    }

    /// <summary>
    /// Only the chosen crate stays active and the menu particles stop looping; the other crates are
    /// turned off.
    /// </summary>
    public void OnOpenCrate(int crateId)
    {
        var main = menuParticles.main;
        main.loop = false;
        cratesButton.SetActive(false);
        canvas.GetComponent<Animator>().SetBool("Inf",false);
        cameraController.GetComponentInChildren<Animator>().SetBool("Show",false);
        
        for (int i = 0; i < crates.Length; i++)
        {
            if (crateId != i)
            {
                crates[i].gameObject.SetActive(false);
            }
            
        }
    }
    /// <summary>
    /// Level 2 gets the upgrade free and swaps loot button 3 for buttons 0 and 1. Any other level
    /// shows a rewarded video with adsId 2 and upgrades in RewardResult.
    /// </summary>
    public void OnUpgrade()
    {
        switch (levelController.level)
        {
            case 2:
                uiSource.PlayOneShot(interfaceFx[1]);
                lootButtons[0].SetActive(true);
                lootButtons[1].SetActive(true);
                lootButtons[3].SetActive(false);
                canvas.GetComponent<Animator>().SetTrigger("LootUpgrade");
                StartCoroutine(UpgradeProcess());
                break;
            default:
                adsId = 2;
                Appodeal.show(Appodeal.REWARDED_VIDEO);
                break;
        }
        
    }
    /// <summary>
    /// Hides button 2, so each crate can be upgraded once. Rarity steps up one colour, capped at
    /// the last entry of RareColors.
    /// </summary>
    IEnumerator UpgradeProcess()
    {
        lootButtons[2].SetActive(false);
        rareId++;
        if (rareId > RareColors.Length-1)
        {
            rareId--;
        }
        while (lootRareIcon.color != RareColors[rareId])
        {
            lootRareIcon.color = Color.Lerp(lootRareIcon.color,RareColors[rareId],Time.unscaledDeltaTime*35);
            yield return null;
        }
        // Each upgrade gains 1 for MaxShells and 8 for every other type, so 12.5% becomes 20.5%.
        // Labels are rewritten in the same formats ExplosionCrate uses, 0.02 real seconds apart.
        for (int i = 0; i < dropWeapon.upgrades.Count; i++)
        {
            switch (dropWeapon.upgrades[i].boostType)
            {
                case Upgrade.Type.MaxShells:
                    dropWeapon.upgrades[i].value += 1;
                    break;
                default:
                    dropWeapon.upgrades[i].value += 8;
                    break;
            }
            
            switch (dropWeapon.upgrades[i].boostType)
            {
                case Upgrade.Type.MaxAmo:
                    lootUpgrades[i].transform.GetChild(1).GetComponent<Text>().text = dropWeapon.upgrades[i].name+" <color=aqua>"+dropWeapon.upgrades[i].value+" bullets</color>.";
                    break;
                case Upgrade.Type.MaxShells:
                    lootUpgrades[i].transform.GetChild(1).GetComponent<Text>().text = dropWeapon.upgrades[i].name+" <color=aqua>"+dropWeapon.upgrades[i].value+"</color>.";
                    break;
                default:
                    lootUpgrades[i].transform.GetChild(1).GetComponent<Text>().text = dropWeapon.upgrades[i].name+" <color=aqua>"+dropWeapon.upgrades[i].value+"%</color>.";
                    break;
            }
            
            yield return new WaitForSecondsRealtime(.02f);
        }
    }
    public void ShowCurrWeapon()
    {
        eqWeapons = !eqWeapons;
    }

    /// <summary>
    /// "Rate" set to 1 stops the rating prompt from appearing again.
    /// </summary>
    public void OnRateNo()
    {
        PlayerPrefs.SetInt("Rate",1);
        Restart();
    }
    public void OnRateLater()
    {
        Restart();
    }
    /// <summary>
    /// The store page opens only on Android; every platform stores "Rate" and restarts.
    /// </summary>
    public void OnRateUs()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            Application.OpenURL("market://details?id=com.jalleno.beatthedead");
        }
        
        PlayerPrefs.SetInt("Rate",1);
        Restart();
    }

    /// <summary>
    /// Saves the weapon id, upgrade count, and each upgrade's id and value under "w_u_"+i and
    /// "w_u_"+i+"_v"; two upgrades write w_u_0, w_u_0_v, w_u_1 and w_u_1_v. It then advances the
    /// saved level and stores the rarity.
    /// </summary>
    public void OnGrabWeapon()
    {
        PlayerPrefs.SetInt("w_id",dropWeapon.id);
        PlayerPrefs.SetInt("w_u_c",dropWeapon.upgrades.Count);
        for (int i = 0; i < dropWeapon.upgrades.Count; i++)
        {
            PlayerPrefs.SetInt("w_u_"+i,dropWeapon.upgrades[i].id);
            PlayerPrefs.SetFloat("w_u_"+i+"_v",dropWeapon.upgrades[i].value);
        }
        PlayerPrefs.SetInt("Level",PlayerPrefs.GetInt("Level",1)+1);
        PlayerPrefs.SetInt("w_r",rareId);
        // Until the player has rated, every fifth level shows the rating prompt instead of
        // reloading here; each rating handler above calls Restart.
        if (PlayerPrefs.GetInt("Rate",0) < 1)
        {
            if (levelController.level%5 ==0)
            {
                canvas.GetComponent<Animator>().SetTrigger("Rate");
            }
            else
            {
                Restart();
            }
        }
        else
        {
            Restart();
        }
        
    }
    /// <summary>
    /// Leaves the previously saved weapon in place, advances the level, and goes through the same
    /// rating choice as OnGrabWeapon.
    /// </summary>
    public void OnDrop()
    {
        PlayerPrefs.SetInt("Level",PlayerPrefs.GetInt("Level",1)+1);
        canvas.GetComponent<Animator>().SetTrigger("Rate");
        if (PlayerPrefs.GetInt("Rate",0) < 1)
        {
            if (levelController.level%5 ==0)
            {
                canvas.GetComponent<Animator>().SetTrigger("Rate");
            }
            else
            {
                Restart();
            }
        }
        else
        {
            Restart();
        }
    }

    /// <summary>
    /// Ignored while a flash is running. Flashing rises to full and falls back at 25 alpha per real
    /// second, about 0.04 s each way.
    /// </summary>
    public void OnFlash()
    {
        if (flash.alpha > 0)
        {
            return;
        }
        StartCoroutine(Flashing());
    }
    IEnumerator Flashing()
    {
        while (flash.alpha <1)
        {
            flash.alpha = Mathf.MoveTowards(flash.alpha,1,Time.unscaledDeltaTime*25);
            yield return null;
        }
        while (flash.alpha >0)
        {
            flash.alpha = Mathf.MoveTowards(flash.alpha,0,Time.unscaledDeltaTime*25);
            yield return null;
        }
    }
    public void ExplosionCrate()
    {
        // The roll uses a level capped at 100; the saved level is read back into levelController
        // at the end of this method.
        if (levelController.level > 100)
        {
            levelController.level = 100;
        }

        // The paid upgrade button appears only from level 3 when a rewarded video is ready.
        if (levelController.level >2 && Appodeal.canShow(Appodeal.REWARDED_VIDEO)&& Appodeal.isLoaded(Appodeal.REWARDED_VIDEO))
        {
            lootButtons[2].SetActive(true);
        }
        else
        {
            lootButtons[2].SetActive(false);
        }
        // The player's current weapon fills the comparison panel that ShowCurrWeapon fades in.
        Weapon currWeapon = player.GetComponent<PlayerController>().weapon;

        currWeaponIcon.sprite = currWeapon.icon;
        for (int i = 0; i < currWeapon.upgrades.Count; i++)
        {
            
            currWeaponUpgrades[i].SetActive(true);
            currWeaponUpgrades[i].transform.GetChild(0).GetComponent<Image>().sprite = currWeapon.upgrades[i].icon;
            switch (currWeapon.upgrades[i].boostType)
            {
                case Upgrade.Type.MaxAmo:
                    currWeaponUpgrades[i].transform.GetChild(1).GetComponent<Text>().text = currWeapon.upgrades[i].name+" <color=aqua>"+currWeapon.upgrades[i].value+" bullets</color>.";
                    break;
                case Upgrade.Type.MaxShells:
                    currWeaponUpgrades[i].transform.GetChild(1).GetComponent<Text>().text = currWeapon.upgrades[i].name+" <color=aqua>"+currWeapon.upgrades[i].value+"</color>.";
                    break;
                default:
                    currWeaponUpgrades[i].transform.GetChild(1).GetComponent<Text>().text = currWeapon.upgrades[i].name+" <color=aqua>"+currWeapon.upgrades[i].value+"%</color>.";
                    break;
            }
            
        }
        #region weapon logic
        int pickedId = 0;
        bool newWeapon = false;
        List<Weapon> avWeapons = new List<Weapon>();
        // Weapons unlocked below this level join the weighted pool. The first weapon whose
        // minLevel equals the level is offered as a new weapon and ends the scan, so the array
        // order matters and weapons after it stay out of the pool.
        for (int i = 0; i < weapons.Length; i++)
        {
            if (weapons[i].minLevel < levelController.level)
            {
                avWeapons.Add(weapons[i]);
            }
            else if  (weapons[i].minLevel == levelController.level)
            {
                dropWeapon = weapons[i];
                newWeapon = true;
                break;
            }
        }
        float totalChance = 0;
        for (int i = 0; i < avWeapons.Count; i++)
        {
            totalChance += avWeapons[i].dropChance;
        }
        // Weighted pick: with chances 5, 3 and 2 the total is 10, and a roll of 6.4 passes the
        // running sums 5 and 8 at index 1.
        float w_roll = UnityEngine.Random.Range(0,totalChance);
        float w_cur_roll = 0;
        for (int i = 0; i < avWeapons.Count; i++)
        {
            w_cur_roll += avWeapons[i].dropChance;
            if (w_roll < w_cur_roll)
            {
                pickedId = i;
                break;
            }
        }
        
        if (!newWeapon)
        {
            dropWeapon = avWeapons[pickedId];
        }
        else
        {
            newWeaponIcon.SetActive(true);
        }
        
        // The loot budget uses the int overload of Random.Range, whose top is exclusive. At level
        // 10 the offset is -10..9, giving a budget of 30..49.
        float maxLootCount = (levelController.level*4+UnityEngine.Random.Range(-levelController.level,levelController.level));
        float maxLoot = maxLootCount;
        
        
        for (int i = 0; i < lootUpgrades.Length; i++)
        {
            lootUpgrades[i].SetActive(false);
        }
        // The offered weapon's upgrades are rebuilt from scratch for this crate.
        dropWeapon.upgrades.Clear();
        pickedId = 0;
        List<Upgrade> avUpgrades = new List<Upgrade>();
        // Upgrades qualify when unlocked at or below the level and when no entry in their
        // conflictWeapon list matches the offered weapon's type.
        for (int i = 0; i < upgrades.Length; i++)
        {
            if (upgrades[i].minLevel <= levelController.level)
            {
                bool conflict = false;
                for (int j = 0; j < upgrades[i].conflictWeapon.Length; j++)
                {
                    if (dropWeapon.type == upgrades[i].conflictWeapon[j])
                    {
                        conflict = true;
                    }
                }
                if (!conflict)
                {
                    avUpgrades.Add(upgrades[i]);
                }
            }
        }
        
        // Up to four upgrades draw on the budget, each picked by weight and then removed from the
        // pool so it cannot repeat.
        for (int i = 0; i < 4; i++)
        {
            totalChance= 0;
            for (int j = 0; j < avUpgrades.Count; j++)
            {
                totalChance += avUpgrades[j].dropChance;
            }
            w_roll = UnityEngine.Random.Range(0,totalChance);
            w_cur_roll = 0;
            for (int j = 0; j < avUpgrades.Count; j++)
            {
                w_cur_roll+= avUpgrades[j].dropChance;
                if (w_roll < w_cur_roll)
                {
                    pickedId = j;
                    break;
                }
            }
            // The roll's floor is the level ±15%, capped at 100, so higher levels roll larger
            // shares of the budget.
            float luckyBonus = 0;
            if (levelController.level > 100)
            {
                luckyBonus = 100 + UnityEngine.Random.Range(-levelController.level*.15f,levelController.level*.15f);
            }
            else
            {
                luckyBonus = levelController.level + UnityEngine.Random.Range(-levelController.level*.15f,levelController.level*.15f);
            }
            if (luckyBonus > 100)
            {
                luckyBonus = 100;
            }
            // Each roll takes between that floor and 100 from the budget; once the budget is
            // smaller, it takes the remainder. At level 10 with a budget of 40, a roll of 35
            // leaves 5, the next roll takes those 5, and the third gets 0 and stops the loop.
            float rand = UnityEngine.Random.Range(luckyBonus,100);
            if (maxLoot > rand)
            {
                maxLoot -= rand;
            }
            else
            {
                rand = maxLoot;
                maxLoot = 0;
            }
            // The share is scaled by the upgrade's multiplier and rounded to one decimal. Ammo and
            // shell counts are then truncated to whole numbers, and an upgrade that ends at 0 is
            // not added.
            rand *= avUpgrades[pickedId].multiplier;
            avUpgrades[pickedId].value = (float)System.Math.Round(rand,1);
            switch (avUpgrades[pickedId].boostType)
            {
                case Upgrade.Type.MaxAmo:
                case Upgrade.Type.MaxShells:
                    avUpgrades[pickedId].value =(int) avUpgrades[pickedId].value;
                    break;
            }
            
            if (rand > 0)
            {
                if (avUpgrades[pickedId].value > 0)
                {
                    dropWeapon.upgrades.Add(avUpgrades[pickedId]);
                    avUpgrades.RemoveAt(pickedId);
                }
                
            }
            else
            {
                break;
            }
           
        }
        // budgetTop and budgetBottom are the top and bottom of the budget range (level*5 and
        // level*3), so rarePercent is how far the rolled budget sits above the bottom. Example at
        // level 10: top 50, bottom 30, a budget of 45 gives belowTop=25 and rarePercent=75, which
        // maps to case 7 and rareId 3.
        float budgetTop = levelController.level*4+levelController.level;
        float budgetBottom = levelController.level*4-levelController.level;
        float belowTop = (budgetTop-maxLootCount)/(budgetTop-budgetBottom)*100;
        float rarePercent = 100-belowTop;
        // Each ten points of rarePercent is one case: 0–19 gives rareId 0, 20–49 gives 1, 50–69
        // gives 2, 70–89 gives 3 and 90–99 gives 4.
        switch ((int)(10*(rarePercent/100)))
        {
            case 0:
            case 1:
                rareId = 0;
                break;
            case 2:
            case 3:
            case 4:
                rareId = 1;
                break;
            case 5:
            case 6:
                rareId = 2;
                break;
            case 7:
            case 8:
                rareId = 3;
                break;
            case 9:
                rareId = 4;
                break;
        }
        lootRareIcon.color = RareColors[rareId];
        #endregion
        // The loot panel shows one row per rolled upgrade, in the same label formats as the
        // current-weapon rows.
        lootWeaponIcon.sprite = dropWeapon.icon;
        for (int i = 0; i < dropWeapon.upgrades.Count; i++)
        {
            lootUpgrades[i].SetActive(true);
            lootUpgrades[i].transform.GetChild(0).GetComponent<Image>().sprite = dropWeapon.upgrades[i].icon;
            switch (dropWeapon.upgrades[i].boostType)
            {
                case Upgrade.Type.MaxAmo:
                    lootUpgrades[i].transform.GetChild(1).GetComponent<Text>().text = dropWeapon.upgrades[i].name+" <color=aqua>"+dropWeapon.upgrades[i].value+" bullets</color>.";
                    break;
                case Upgrade.Type.MaxShells:
                    lootUpgrades[i].transform.GetChild(1).GetComponent<Text>().text = dropWeapon.upgrades[i].name+" <color=aqua>"+dropWeapon.upgrades[i].value+"</color>.";
                    break;
                default:
                    lootUpgrades[i].transform.GetChild(1).GetComponent<Text>().text = dropWeapon.upgrades[i].name+" <color=aqua>"+dropWeapon.upgrades[i].value+"%</color>.";
                    break;
            }
            
        }
        // All crates hide as the explosion prefab spawns under the camera, and the camera's child
        // 1 and the loot panel open.
        for (int i = 0; i < crates.Length; i++)
        {
            crates[i].gameObject.SetActive(false);
        }
        Instantiate(greenExplosion,cameraController.transform,false);
        cameraController.transform.GetChild(1).gameObject.SetActive(true);
        canvas.GetComponent<Animator>().SetBool("OpenLoot",true);
        levelController.level = PlayerPrefs.GetInt("Level",1);
    }

    /// <summary>
    /// endGameplay is set before any fade starts so ChangeColorAmbient leaves the end track
    /// playing. EndFog runs for both outcomes.
    /// </summary>
    public void EndGame()
    {
        endGameplay = true;
        StartCoroutine(EndFog());
        
        // Death plays music[3] and fades to ambient colour 2; a win plays music[2], calls
        // GetKillDamage on each remaining zombie and fades back to colour 0.
        if (player.GetComponent<PlayerController>().die)
        {
            musicSource.Stop();
            musicSource.PlayOneShot(music[3]);
            informationTableText.text = "Infected!";
            canvas.GetComponent<Animator>().SetBool("Inf",true);
            StartCoroutine(ChangeColorAmbient(2));
        }
        else
        {
            
            musicSource.Stop();
            musicSource.PlayOneShot(music[2]);
            informationTableText.text = "Great!";
            for (int i = 0; i < zombies.Count; i++)
            {
                zombies[i].GetComponent<ZombieController>().GetKillDamage();
            }
            StartCoroutine(ChangeColorAmbient(0));
        }
    }
    public void UpdateMission()
    {
        // The text, and the KillAll completion check, only run while the mission text is visible.
        if (missionText.GetComponent<CanvasGroup>().alpha > 0)
        {
            missionText.GetComponent<Scaler>().Animation();
            switch (levelController.gameType)
            {
                case LevelGenerator.Type.DestroyTarget:
                    missionText.text = "targets left: "+targets;
                    break;
                case LevelGenerator.Type.KillAll:
                    missionText.text = "infected left: "+countOfZombies;
                    if (countOfZombies == 0)
                    {
                        missionComplete = true;
                    }
                    break;
                case LevelGenerator.Type.TakePos:
                    missionText.text = "turn on generator";
                    break;
                case LevelGenerator.Type.RepairVeh:
                    missionText.text = "fix the car";
                    break;
            }
        }
        // The tick starts filling once, the first time a completed mission is seen with an empty
        // tick.
        if (missionComplete && missionTick.fillAmount == 0)
        {
            StartCoroutine(MissionTickProgress());
        }
        // On every fifth level the first completion spawns a boss instead of ending the level; the
        // next completion, with bossSpawn already set, ends it.
        if (missionComplete && !bossSpawn && levelController.level %5 ==0 )
        {
            bossSpawn = true;
            player.GetComponent<Animator>().SetBool("Reload",true);
            StartCoroutine(ChangeColorAmbient(1));
            List<GameObject> zombieBosses = new List<GameObject>();
            // Bosses unlocked below the level form the pool, but one whose minLevel equals the
            // level replaces the pool and ends the scan.
            for (int i = 0; i < bosses.Length; i++)
            {
                if (bosses[i].GetComponent<ZombieController>().minLevel < levelController.level)
                {
                    zombieBosses.Add(bosses[i]);
                }
                else if (bosses[i].GetComponent<ZombieController>().minLevel == levelController.level)
                {
                    zombieBosses.Clear();
                    zombieBosses.Add(bosses[i]);
                    break;
                }
            }
            
            musicSource.Stop();
            musicSource.PlayOneShot(music[1]);
            aSource.PlayOneShot(zombieFx[UnityEngine.Random.Range(0,zombieFx.Length)]);
            GameObject boss = Instantiate(zombieBosses[UnityEngine.Random.Range(0,zombieBosses.Count)]);
            cameraController.ShowBoss(boss.transform);
            Instantiate(bossHole,boss.transform.position+Vector3.up*.05f,bossHole.transform.rotation);
            // Objects within 2 units of the boss are destroyed unless tagged ZBall, Ground,
            // Mission, Zombie or Player.
            Collider[] c = Physics.OverlapSphere(boss.transform.position, 2);
            foreach (var col in c)
            {
                switch (col.tag)
                {
                    case "ZBall":
                    case "Ground":
                    case "Mission":
                    case "Zombie":
                        break;
                    case "Player":
                        break;
                    default:
                        Destroy(col.gameObject);
                        break;
                }
                
            }
        }
        else if (missionComplete)
        {
            informationTableText.text = "Great!";
            canvas.GetComponent<Animator>().SetBool("Inf", true);
            EndGame();
        }
    }
    public void UpdateBulletIcons(Sprite icon)
    {
        for (int i = 0; i < bulletsContainter.childCount; i++)
        {
            bulletsContainter.GetChild(i).GetComponent<Image>().sprite = icon;
        }
    }
    /// <summary>
    /// Children past maxAmo are hidden. The count of indices 0..maxAmo above currAmo gives the
    /// spent rounds: with maxAmo 6 and currAmo 4 that is 2, so children 0 and 1 dim to 0.4 and
    /// children 2 to 5 stay at full alpha.
    /// </summary>
    public void UpdateBullets(int maxAmo, int currAmo)
    {
        #region updatebullet
        for (int i = 0; i < bulletsContainter.childCount; i++)
        {
            if (maxAmo > i)
            {
                bulletsContainter.GetChild(i).gameObject.SetActive(true);
            }
            else
            {
                bulletsContainter.GetChild(i).gameObject.SetActive(false);
            }
        }
        int empty = 0;
        for (int i = 0; i < maxAmo+1; i++)
        {
            if (currAmo < i)
            {
                empty++;
            }
            
        }
        for (int i = 0; i < maxAmo; i++)
        {
            if (i >= empty)
            {
                bulletsContainter.GetChild(i).GetComponent<CanvasGroup>().alpha = 1;
            }
            else
            {
                bulletsContainter.GetChild(i).GetComponent<CanvasGroup>().alpha = .4f;
            }
        }
        #endregion
    }
    /// <summary>
    /// The impact spawns on the child at maxAmo - currAmo, parented to the weapon icon: with maxAmo
    /// 6 and currAmo 4 it lands on child 2.
    /// </summary>
    public void BulletImpact(int currAmo,int maxAmo)
    {
        int spentRound = maxAmo-currAmo;
        Instantiate(bulletImpactPrefab,bulletsContainter.GetChild(spentRound).transform.position,bulletsContainter.GetChild(spentRound).transform.rotation,weaponIcon.transform);
    }

    public void Restart()
    {
        
        // After a death the "LD" counter rises and an interstitial has a 1 in 7 chance
        // (Random.Range(0,7) returns 0 to 6); after a win the chance is 1 in 4.
        if (player.GetComponent<PlayerController>().die)
        {
            PlayerPrefs.SetInt("LD",PlayerPrefs.GetInt("LD")+1);
            if (UnityEngine.Random.Range(0,7) == 6)
            {
                canAd =true;
            }
        }
        else
        {
            if (UnityEngine.Random.Range(0,4) == 3)
            {
                canAd =true;
            }
        }
        // A rewarded video already paid in this scene, a level below 4, or the no-ads receipt each
        // cancel the interstitial.
        if (showR || levelController.level < 4 || purchaser.GetReceipt("btdnoads"))
        {
            canAd = false;
        }
        if (canAd && Appodeal.isLoaded(Appodeal.INTERSTITIAL))
        {
            Appodeal.show(Appodeal.INTERSTITIAL);
        }

        // During rage the count is not saved, so the key keeps its earlier value and the reset to
        // 0 in RageProgress does not reach the next scene.
        if (!rage)
        {
            PlayerPrefs.SetInt("Rage",currRage);
        }
        SceneManager.LoadScene("Game");
    }
    #endregion
}
