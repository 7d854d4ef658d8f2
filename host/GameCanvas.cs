/*
 * Builds the game Canvas and every UI element the GameController reads, storing each one in a gc
 * field as it is made. The Canvas Animator held in screen collects clips. Panel makes a hidden
 * panel and lists it in a zero-length clip keyed by an animator parameter, and the JoyTutor and
 * Rate clips are set up the same way by hand. Buttons call GameController and Purchaser methods
 * directly, so gc, gc.purchaser and templates must exist before MakeCanvas runs.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using static Host.Build;

namespace Host
{
    /// <summary>The Canvas: its Animator's clips switch the panels; buttons are wired as in the scene.</summary>
    sealed partial class GameScene
    {
        /// <summary>The Canvas animator's bool parameters, in the order look prints them.</summary>
        public static readonly string[] ScreenBools = { "Start", "OpenInterface", "Inf", "OpenLoot", "JoyTutor", "Menu" };

        /// <summary>
        /// Assigned at the start of MakeCanvas, before any Panel call adds clips to it.
        /// </summary>
        Animator screen;

        GameObject Panel(string name, GameObject parent, string parameter)
        {
            // The panel starts inactive and is listed as the only object of a zero-length,
            // non-looping clip under the given parameter.
            var panel = Inactive(Ui(name, parent));
            var clip = Clip(parameter, 0, false);
            clip.objects.Add(panel);
            screen.clips.Add(clip);
            return panel;
        }

        static CanvasGroup Group(GameObject g, float alpha)
        {
            // Gets or adds a CanvasGroup and sets its alpha. It returns the group so callers can
            // set more fields, as with blocksRaycasts on the restart button.
            var group = g.GetComponent<CanvasGroup>() ?? g.AddComponent<CanvasGroup>();
            group.alpha = alpha;
            return group;
        }

        /// <summary>An upgrade row: child 0 an Image, child 1 a Text.</summary>
        static GameObject Row(string name, GameObject parent)
        {
            var row = Inactive(Ui(name, parent));
            Picture("icon", row);
            Label("info", row);
            return row;
        }

        void MakeCanvas()
        {
            // The Canvas and its Animator share one root object, and screen must be set here
            // before the first Panel call.
            var canvas = Ui("Canvas", null, typeof(Canvas), typeof(Animator));
            gc.canvas = canvas.GetComponent<Canvas>();
            screen = canvas.GetComponent<Animator>();
            // Boss and LootUpgrade get empty clips right away, while the Rate trigger's clip is
            // added later by Panel.
            screen.triggers.AddRange(new[] { "Rate", "Boss", "LootUpgrade" });
            screen.clips.Add(Clip("Boss", 0, false));
            screen.clips.Add(Clip("LootUpgrade", 0, false));
            gc.debugText = Label("debugText", canvas);
            gc.flash = Group(Ui("flash", canvas), 0);

            var start = Panel("StartPanel", canvas, "Start");
            gc.startTexts = new[] { Label("startDay", start), Label("startMission", start) };
            Tap("Start", start, gc.OnStartGame);

            var hud = Panel("HUD", canvas, "OpenInterface");
            // These texts are children of the Canvas, not the HUD, so they are not hidden along
            // with the inactive HUD panel.
            gc.dayText = Label("dayText", canvas);
            gc.missionText = Label("missionText", canvas);
            gc.missionText.gameObject.AddComponent<Scaler>();
            Group(gc.missionText.gameObject, 1);
            // Fill 0: the mission tick starts empty.
            gc.missionTick = Picture("missionTick", hud, 0);
            gc.weaponIcon = Picture("weaponIcon", hud);
            gc.bulletsContainter = Ui("bulletsContainter", hud).transform;
            // As many bullet icons as the largest magazine: the machinegun's 20, a MaxAmo roll of
            // up to 10 and a watched ad's 8.
            for (int i = 0; i < 38; i++) Ui("bullet" + i, gc.bulletsContainter.gameObject, typeof(Image), typeof(CanvasGroup));
            gc.rareIcon = Picture("rareIcon", hud);
            // Four upgrade slots, with index 0 to 3 in both name and array position.
            gc.upgradeIcons = Array.ConvertAll(new[] { 0, 1, 2, 3 }, i => Picture("upgradeIcon" + i, hud));
            gc.rageBar = Picture("rageBar", hud);
            // The Rage button starts hidden.
            gc.rageButton = Inactive(Tap("Rage", hud, gc.StartRage));
            Tap("Menu", hud, gc.OnOpenMenu);
            Tap("Book", hud, gc.OnOpenZombieBook);
            gc.bookMark = Inactive(Ui("bookMark", hud, typeof(Scaler)));
            gc.bossBar = Group(Ui("bossBar", hud), 0);
            Picture("bossHp", gc.bossBar.gameObject);

            gc.joyTutorial = Group(Ui("joyTutorial", canvas), 0);
            // The tutorial overlay is a button covering the Canvas, listed in the JoyTutor clip by
            // hand rather than through Panel.
            var tutorial = Inactive(Tap("Tutorial", canvas, gc.OnCloseMenu));
            // This listener is added after the one from Tap, so OnCloseMenu runs before the
            // overlay deactivates itself.
            tutorial.GetComponent<Button>().onClick.AddListener(() => tutorial.SetActive(false));
            var joy = Clip("JoyTutor", 0, false);
            joy.objects.Add(tutorial);
            screen.clips.Add(joy);

            var inf = Panel("InfPanel", canvas, "Inf");
            gc.informationTableText = Label("informationTableText", inf);
            // The restart button starts hidden and non-interactable. The next line gives it alpha
            // 0 and stops it catching raycasts.
            gc.restartButton = Inactive(Tap("Restart", inf, gc.Restart));
            gc.restartButton.GetComponent<Button>().interactable = false;
            Group(gc.restartButton, 0).blocksRaycasts = false;
            Group(Label("restartLabel", gc.restartButton, "restart").gameObject, 0.3f);
            // Revive is a child of the restart button with its own group at alpha 1. It calls
            // gc.Antivirus, and restartBar is its fill image.
            var revive = Tap("Revive", gc.restartButton, gc.Antivirus);
            Group(revive, 1);
            gc.restartBar = Picture("restartBar", revive);

            gc.cratesButton = Inactive(Ui("cratesButton", canvas));
            for (int i = 0; i < 3; i++)
            {
                // Each lambda needs its own copy of the index; the loop variable itself would read
                // 3 in every closure by click time.
                int id = i;
                // OnOpenCrate runs before the crate's Open trigger. gc.crates is read only at
                // click time.
                Tap("Crate" + i, gc.cratesButton, () => gc.OnOpenCrate(id), () => gc.crates[id].GetComponent<Animator>().SetTrigger("Open"));
            }

            var loot = Panel("loot", canvas, "OpenLoot");
            gc.loot = loot;
            gc.newWeaponIcon = Inactive(Label("newWeaponIcon", loot, "new weapon").gameObject);
            var lootGroup = Group(Ui("lootGroup", loot), 1);
            // A one-element array holding the single loot group.
            gc.lootGroup = new[] { lootGroup };
            gc.lootRareIcon = Picture("lootRareIcon", lootGroup.gameObject);
            gc.lootWeaponIcon = Picture("lootWeaponIcon", lootGroup.gameObject);
            gc.lootUpgrades = Array.ConvertAll(new[] { 0, 1, 2, 3 }, i => Row("lootUpgrade" + i, lootGroup.gameObject));
            // The current-weapon group starts at alpha 0, while the loot group above starts at 1.
            gc.currWeaponGroup = Group(Ui("currWeaponGroup", loot), 0);
            gc.currWeaponIcon = Picture("currWeaponIcon", gc.currWeaponGroup.gameObject);
            gc.currWeaponRareIcon = Picture("currWeaponRareIcon", gc.currWeaponGroup.gameObject);
            gc.currWeaponUpgrades = Array.ConvertAll(new[] { 0, 1, 2, 3 }, i => Row("currUpgrade" + i, gc.currWeaponGroup.gameObject));
            // The order is Grab, Drop, AdUpgrade, FreeUpgrade, and the last two both call
            // OnUpgrade.
            gc.lootButtons = new[] { Tap("Grab", loot, gc.OnGrabWeapon), Tap("Drop", loot, gc.OnDrop), Tap("AdUpgrade", loot, gc.OnUpgrade), Tap("FreeUpgrade", loot, gc.OnUpgrade) };
            Tap("Compare", loot, gc.ShowCurrWeapon);

            // This Panel call must come before the Find below, which looks up the Rate clip by its
            // parameter.
            var rate = Panel("RatePanel", canvas, "Rate");
            // The rating panel is drawn over the loot panel: the loot buttons cannot be reached under it.
            screen.clips.Find(c => c.parameter == "Rate").covers.Add(Group(loot, 1));
            Tap("RateUs", rate, gc.OnRateUs);
            Tap("RateNo", rate, gc.OnRateNo);
            Tap("RateLater", rate, gc.OnRateLater);

            gc.menu = Inactive(Ui("menu", canvas));
            Label("settingsTitle", gc.menu, "settings").gameObject.AddComponent<Scaler>().bzz = true;
            gc.volumeSlider = Ui("volumeSlider", gc.menu, typeof(Slider), typeof(Scaler)).GetComponent<Slider>();
            gc.volumeText = Label("volumeText", gc.menu);
            gc.reloadSlider = Ui("reloadSlider", gc.menu, typeof(Slider), typeof(Scaler)).GetComponent<Slider>();
            // Only the reload slider's maximum is set, to 3; the volume slider keeps its default
            // range.
            gc.reloadSlider.maxValue = 3;
            gc.reloadText = Label("reloadText", gc.menu);
            Tap("Close", gc.menu, gc.OnCloseMenu);
            // The purchase buttons call the Purchaser on the controller object; Restore starts
            // hidden.
            gc.noAdsButton = Tap("NoAds", gc.menu, gc.purchaser.BuyNonConsumable);
            gc.restoreButton = Inactive(Tap("Restore", gc.menu, gc.purchaser.RestorePurchases));

            gc.book = Inactive(Ui("book", canvas));
            gc.bookTitle = Label("bookTitle", gc.book, "bestiary");
            gc.cardDescription = Label("cardDescription", gc.book);
            gc.cardDescription.gameObject.AddComponent<Scaler>();
            gc.bookList = new[] { Ui("zombieList", gc.book, typeof(GridLayoutGroup)), Inactive(Ui("bossList", gc.book, typeof(GridLayoutGroup))) };
            // Eighteen cards: indices 0 to 8 go into zombieList and 9 to 17 into the hidden
            // bossList.
            gc.zombieCards = new GameObject[18];
            for (int i = 0; i < 18; i++)
            {
                int id = i;
                var card = Tap("Card" + i, gc.bookList[i < 9 ? 0 : 1], () => gc.OpenZombieCard(id));
                card.AddComponent<Scaler>();
                // i % 9 is the slot within a list, % 3 gives the column and / 3 the row. Card 13
                // is slot 4, column 1, row 1, so it sits at (130, -170).
                card.GetComponent<RectTransform>().anchoredPosition = new Vector2(i % 9 % 3 * 130, -(i % 9 / 3) * 170);
                Picture("portrait", Ui("frame", card)).color = Color.black;
                // The hidden text counts from 0 within each list, so card 11 reads "boss kind 2".
                Inactive(Label("description", card, i < 9 ? "infected kind " + i : "boss kind " + (i - 9)).gameObject);
                gc.zombieCards[i] = card;
            }
            gc.bookButtons = new[] { Tap("Zombies", gc.book, () => gc.OnChangeCards(false)), Tap("Bosses", gc.book, () => gc.OnChangeCards(true)) };
            // Only the Zombies tab's outline is on, matching zombieList being the visible list.
            gc.bookButtons[0].AddComponent<Outline>();
            gc.bookButtons[1].AddComponent<Outline>().enabled = false;
            Tap("Close", gc.book, gc.OnCloseMenu);

            // The bullet-case template is a UI object under the inactive templates root with a 2D
            // Rigidbody, and bulletUiImpact is set on its GarbageDestroyer.
            gc.bulletImpactPrefab = Ui("bulletCase", templates, typeof(Image), typeof(Rigidbody2D), typeof(CanvasGroup), typeof(GarbageDestroyer));
            gc.bulletImpactPrefab.GetComponent<GarbageDestroyer>().bulletUiImpact = true;
        }
    }
}
