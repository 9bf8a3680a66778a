// The scene table and the prefab table: what Unity's scenes and prefabs hold that the code looks up.
// Each entry is "path[#tag][:component,component][=field][@Root.Method]"; every object is a placeholder (blank content).
// "@Root.Method" is a tk2dUIItem's click message set in the inspector: the tap calls Method on the scene root Root.
// An inspector field left empty gets the object of its name, or a blank child of that name. A path ending in "!" starts inactive;
// one ending in "(x,y)" lies there (GameScene's table: the room's row of four above, the player's row below).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace CardCrawl.Player
{
    /// <summary>
    /// Turns the compact entries into engine builders. Register stores one builder per scene and
    /// one per prefab. Each builder creates placeholder objects, tags them and adds components by
    /// type name, then fills the game components' empty public fields by name. Register must run
    /// before any builder, since Fill reads the variants it sets.
    /// </summary>
    public static class SceneTable
    {
        /// <summary>Objects of the first scene that keep themselves through scene loads: built when missing.</summary>
        static readonly string[] persistent =
        {
            "Intro:AudioSource,sharedAudio", "TaverneAtmo:AudioSource,sharedAudio", "MusicGame:AudioSource,sharedAudio",
            "MusicTrader:AudioSource,sharedAudio", "SoundManager:SoundManager,SoundManagerController",
            "AndroidStoreManager:androidStoreManager",
        };

        /// <summary>
        /// Added to every scene after the persistent objects and before the scene's own entries, so
        /// an entry such as "Scaler/UI/btnSettings" finds the Scaler root already in Build's root
        /// table.
        /// </summary>
        static readonly string[] camera = { "tk2dCamera:Camera", "tk2dCamera/Anchor (UpperCenter)", "Scaler", "Scaler/UI" };

        /// <summary>
        /// Keyed by scene name; a path's first segment names its root, which is created on first
        /// use within a build.
        /// </summary>
        static readonly Dictionary<string, string[]> scenes = new Dictionary<string, string[]>
        {
            ["StartScene"] = new[]
            {
                "Tavern", "Scaler/UI/btnSettings#button:batController",
                "StartController:startController,dailyDungeonController,DailyResults",
                "StartController/btnPlay#button", "StartController/btnDelve#button", "StartController/btnConstructed#button",
                "StartController/btnDaily#button", "StartController/btnBuilder#button", "StartController/btnQuests#button",
                "StartController/btnShop#button", "StartController/btnTrophies#button",
                "Tavern/chain:moveChain", "Tavern/shell:shakeShell",
            },
            ["GameScene"] = new[]
            {
                "GameController:gameController,DragRecognizer", "Scaler=scalerObj", "Scaler/Layout", "Scaler/table=tableObj",
                "Scaler/table/slot0(-429,330)", "Scaler/table/slot1(-143,330)", "Scaler/table/slot2(143,330)",
                "Scaler/table/slot3(429,330)", "Scaler/table/playerLeftHandButton(-429,-200)#slot", "Scaler/table/playerButton(-143,-200)#slot",
                "Scaler/table/playerRightHandButton(143,-200)#slot", "Scaler/table/playerEquipHandButton(429,-200)#slot",
                "Scaler/table/discard(460,-855)", "Scaler/table/deckButton(-460,-855)", "Scaler/table/dealAnchorObj(-460,-855)",
                "Scaler/table/playerCard:playerCardController", "Scaler/UI/btnPause:batController=pauseBtnObj@GameController.Pause",
                "Scaler/table/deckBg", "Scaler/table/deckAnim:tk2dSpriteAnimator", "Scaler/table/maskAnim",
                "Keeper:keeperController,MovieClipBehaviour=keeper", "floatingCards:floatingCardController",
                "alchiFlameLeft", "alchiFlameRight", "alchiFlameParticles",
                "fackel:fackelController", "fackel/fackelSpark", "fackel/fackelShine:fackelShineMove", "gnom:MovieClipBehaviour,gnomAnimationController",
            },
            ["ShopScene"] = new[] { "ShopController:shopController,ScreenRaycaster", "TOP", "BOTTOM", "closeButton#button", "listMover", "unlockArea", "unlockArea/key:shakeKey" },
            ["QuestScene"] = new[] { "QuestController:questController,ScreenRaycaster", "TOP", "BOTTOM", "Dealer" },
            ["TrophyScene"] = new[]
            {
                "GameCenterController:gameCenterController,ScreenRaycaster", "TOP", "BOTTOM", "Scaler/Layout", "Scaler/Layout/Content",
                "trophyHead:moveTrophyHead", "trophyHead/ears:earsmove", "Scaler/Layout/sparkle:playSparkle",
            },
            ["BuilderSelectionScene"] = new[]
            {
                "DungeonSelectionController:DungeonSelectionController", "DraftController:draftController",
                "Lurchi:moveLurchi", "TavernBg:moveTavern", "Scaler/UI/DraftUI!", "Scaler/UI/DraftUI/draftUI", "Scaler/UI/closeBtnDraft!",
                "Scaler/UI:moveUI", "Scaler/UI/BrowseUI/newButton#button", "Scaler/UI/BrowseUI/bestButton#button", "Scaler/UI/BrowseUI/playedButton#button",
                "Scaler/UI/BrowseUI/searchButton#button", "Scaler/UI/BrowseUI/builderUI/builderButton#button", "Scaler/UI/BrowseUI/builderUI/builderText",
            },
            ["BuilderBuilderScene"] = new[]
            {
                "BuilderController:builderController,ScreenRaycaster", "shieldCardsUI", "BuilderController/playerCard:cardValueController",
                "BuilderController/monsterCard:cardValueController", "BuilderController/swordCard:cardValueController",
                "BuilderController/shieldCard:cardValueController", "BuilderController/potionCard:cardValueController",
                "BuilderController/coinCard:cardValueController",
            },
            ["ConstructedScene"] = new[]
            {
                "ConstructedController:constructedController,ScreenRaycaster", "Scaler/Layout", "Scaler/Layout/ScrollableArea_Horizontal:tk2dUIScrollableArea",
                "Scaler/Layout/ScrollableArea_Horizontal/Content", "Scaler/Layout/slot#slot", "ConstructedController/playButton#button",
            },
        };

        // a trophy board: its banner's text and icon are lit or dimmed by their tags
        const string glass = "#glass/banner.text#trophyText/banner.icon#trophyIcon";

        /// <summary>Prefabs by their Resources or pool name: "[#tag][:component,...][/child[#tag]...]", children being the ones the code
        /// finds by name ("a.b" is b inside a).</summary>
        static readonly Dictionary<string, string> prefabs = new Dictionary<string, string>
        {
            ["settingsMenu"] = ":{settings}",
            ["statisticMenu"] = ":statisticMenuController",
            ["usernameMenu"] = "/text/TextInput/button/preText/pretext",
            ["androidUnlockMenu"] = ":androidUnlockMenuController",
            ["androidUnlockInfoMenu"] = ":androidUnlockInfoMenuController",
            ["dailyHighscoreMenu"] = ":dailyHighscoreController/daily_ScrollableArea_Vertical",
            ["dailyResultsMenu"] = ":DailyResultsController",
            ["pauseMenu"] = ":pauseController",
            ["resultMenu"] = ":resultController",
            ["customResultMenu"] = ":customResultController",
            ["dailyResultMenu"] = ":dailyResultController/ScrollableArea_Vertical",
            ["playtestMenu"] = ":playtestMenuController",
            ["questBox"] = ":questBoxController",
            ["playerCard"] = ":playerCardController",
            ["card"] = "#card:cardData",
            ["constructedCard"] = "#card:cardData",
            ["floater"] = "#floater:removeFloater",
            ["cardHighlight"] = "#highlight", ["slotHighlight"] = "#highlight", ["shopHighlight"] = "#highlight", ["banderoleHighlight"] = "#highlight",
            ["coinParticleMove"] = ":coinParticleController",
            ["heartParticleMove"] = ":heartParticleController",
            ["collectionItem"] = ":collectionItemController",
            ["selectionItem"] = ":selectionItemController",
            ["draftItem"] = ":draftItemController",
            ["builderCardItem"] = ":builderCardItemController",
            ["builderTutorialBubble"] = ":tutorialBubbleController",
            ["TrophyListItem"] = "#listItem:trophyListItemControllerAndroid",
            ["TrophyListItemFriends"] = "#listItem:trophyListItemControllerAndroid",
            ["TrophyListItemStreak"] = "#listItem:{streakItem}",
            ["trophyGlass0"] = glass, ["trophyGlass1"] = glass, ["trophyGlass2"] = glass,
            ["trophyGlass3"] = glass, ["trophyGlass4"] = glass, ["trophyGlass5"] = glass,
            ["playerDeathSkullAnim"] = ":deathSkullScaler",
            ["sparkParticleRetina"] = ":removeAfterTime",
            ["Overlay"] = ":removeOverlay", ["loadOverlay"] = ":removeOverlay",
        };

        /// <summary>
        /// Maps the "{name}" component placeholders to the platform's class names; null until
        /// Register runs.
        /// </summary>
        static Dictionary<string, string> variants;
        /// <summary>Scene objects that an inspector field of another name points at ("path=field").</summary>
        static readonly Dictionary<string, GameObject> aliases = new Dictionary<string, GameObject>();

        /// <summary>Fills the engine's scene and prefab tables; the platform picks the variants of a screen.</summary>
        public static void Register(string platform)
        {
            // "ios" turns "{settings}" into settingsController, "amazon" turns it into
            // settingsControllerAmazon, and any other platform string turns it into
            // settingsControllerAndroid.
            variants = new Dictionary<string, string>
            {
                ["{settings}"] = platform == "ios" ? "settingsController" : platform == "amazon" ? "settingsControllerAmazon" : "settingsControllerAndroid",
                ["{streakItem}"] = platform == "ios" ? "trophyListItemStreakController" : "trophyListItemStreakControllerAndroid",
            };
            // Clearing first makes a later Register replace the builders of an earlier one.
            SceneManager.sceneBuilders.Clear();
            Resources.prefabBuilders.Clear();
            // Persistent entries are filtered when the scene is built: an entry goes in only if
            // GameObject.Find returns nothing for its path, so objects kept from an earlier scene
            // are not built twice. Each lambda holds its own scene, as every foreach iteration has
            // a fresh variable.
            foreach (var scene in scenes)
                SceneManager.sceneBuilders[scene.Key] = () => Build(persistent.Where(e => GameObject.Find(Split(e).Item1) == null).Concat(camera).Concat(scene.Value));
            // A prefab builder works on an object that already exists: it tags the listed
            // children, then fills the root and wires its fields within the prefab.
            foreach (var prefab in prefabs)
                Resources.prefabBuilders[prefab.Key] = go =>
                {
                    // parts[0] is the root's "#tag:components" spec and may be empty; for glass,
                    // parts[0] is "#glass" and the children are "banner.text#trophyText" and
                    // "banner.icon#trophyIcon".
                    string[] parts = prefab.Value.Split('/');
                    foreach (string[] child in parts.Skip(1).Select(c => c.Split('#')))
                    {
                        // "banner.text" becomes the path "banner/text", looked up below the prefab
                        // root.
                        GameObject found = go.transform.Find(child[0].Replace('.', '/')).gameObject;
                        // A child written without "#tag" keeps its tag.
                        if (child.Length > 1) found.tag = child[1];
                    }
                    // Passing the prefab's transform makes Named search only below the prefab,
                    // never the scene.
                    Wire(Fill(go, parts[0]), go.transform);
                };
            // Only amazon writes the preference; other platforms leave any stored isAmazon value
            // as it is.
            if (platform == "amazon")
            {
                ObscuredPrefs.SetBool("isAmazon", true);
                ObscuredPrefs.Save();
            }
        }

        /// <summary>
        /// Builds in two passes. The first makes every object and its components. The second wires
        /// fields and click targets, so a field or click may name an object that a later entry
        /// makes.
        /// </summary>
        static void Build(IEnumerable<string> entries)
        {
            // Roots by name for this build only; the Root of an "@Root.Method" must be the first
            // segment of some entry in the same build, or the lookup below throws
            // KeyNotFoundException.
            var roots = new Dictionary<string, GameObject>();
            var components = new List<Component>();
            var clicks = new List<Tuple<GameObject, string[]>>();
            foreach (string entry in entries)
            {
                var spec = Split(entry);
                // Group 1 is the path before the coordinates, groups 2 and 3 are the integer x and
                // y, and group 4 is an optional "!"; "Scaler/table/slot0(-429,330)" gives
                // "Scaler/table/slot0", -429 and 330.
                Match place = Regex.Match(spec.Item1, @"^(.*)\((-?\d+),(-?\d+)\)(!?)$");
                // The "!" is put back after the coordinates are cut, so the inactive check below
                // still sees it.
                string name = place.Success ? place.Groups[1].Value + place.Groups[4].Value : spec.Item1;
                string[] path = name.TrimEnd('!').Split('/');
                if (!roots.TryGetValue(path[0], out GameObject root)) roots[path[0]] = root = GameObject.Placeholder(path[0]);
                // A one-segment path is the root itself; a longer one is looked up below the root
                // by the rest of the path, e.g. "table/slot0" under Scaler.
                GameObject go = path.Length == 1 ? root : root.transform.Find(string.Join("/", path.Skip(1))).gameObject;
                if (place.Success) go.transform.localPosition = new Vector3(int.Parse(place.Groups[2].Value), int.Parse(place.Groups[3].Value), 0);
                if (name.EndsWith("!")) go.SetActive(false);
                // For btnPause, click holds ":batController=pauseBtnObj" and
                // "GameController.Pause"; only the part before "@" goes to Fill.
                string[] click = spec.Item2.Split('@');
                if (click.Length > 1) clicks.Add(Tuple.Create(go, click[1].Split('.')));
                components.AddRange(Fill(go, click[0]));
            }
            foreach (Component component in components) Wire(new[] { component }, null);
            foreach (var click in clicks)
            {
                // The tap target is the root named before the dot, and the method is the part
                // after it: GameController and Pause for btnPause.
                click.Item1.GetComponent<tk2dUIItem>().sendMessageTarget = roots[click.Item2[0]];
                click.Item1.GetComponent<tk2dUIItem>().SendMessageOnClickMethodName = click.Item2[1];
            }
        }

        /// <summary>
        /// Splits an entry at its first '#', ':', '=' or '@' into the path and the spec; an entry
        /// with none of them, such as "Tavern", gets an empty spec.
        /// </summary>
        static Tuple<string, string> Split(string entry)
        {
            int at = entry.IndexOfAny(new[] { '#', ':', '=', '@' });
            // The marker stays at the start of the spec, which is how Fill tells a leading "#tag"
            // apart.
            return at < 0 ? Tuple.Create(entry, "") : Tuple.Create(entry.Substring(0, at), entry.Substring(at));
        }

        /// <summary>Sets the tag and adds the components of a "#tag:component,..." spec.</summary>
        static List<Component> Fill(GameObject go, string spec)
        {
            // "=a,b" after the components registers both a and b as aliases of this object, for
            // Named to use in place of an object of that name.
            string[] fields = spec.Split('=');
            foreach (string field in fields.Skip(1).SelectMany(f => f.Split(','))) aliases[field] = go;
            // parts[0] is "#tag" or empty, and parts[1] is the component list;
            // "#button:batController" tags the object button and adds batController.
            string[] parts = fields[0].Split(':');
            if (parts[0].StartsWith("#")) go.tag = parts[0].Substring(1);
            // A spec without ':' adds nothing; each name goes through variants first, so
            // "{settings}" adds the platform's settings class.
            return parts.Length < 2 ? new List<Component>() : parts[1].Split(',')
                .Select(name => go.AddComponent(TypeOf(variants.TryGetValue(name, out string variant) ? variant : name))).ToList();
        }

        /// <summary>
        /// Searches the game's assembly before the engine's, so a game type wins over an engine
        /// type of the same simple name; First throws when neither has one.
        /// </summary>
        static Type TypeOf(string name)
        {
            return new[] { typeof(startController).Assembly, typeof(GameObject).Assembly }.SelectMany(a => a.GetTypes()).First(t => t.Name == name);
        }

        /// <summary>Points each empty public field of the game's components at the object of its name.</summary>
        static void Wire(IEnumerable<Component> components, Transform prefab)
        {
            // Only components from the game's assembly are wired, and only their public instance
            // fields of GameObject, GameObject[] or a Component type.
            foreach (Component component in components.Where(c => c.GetType().Assembly == typeof(startController).Assembly))
                foreach (FieldInfo field in component.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
                {
                    object value = field.GetValue(component);
                    // A UnityEngine.Object counts as set when its bool conversion is true; any
                    // other value counts as set when it is not null and not an empty array, so
                    // values already given are kept.
                    if (value is UnityEngine.Object o ? o : value != null && !(value is Array array && array.Length == 0)) continue;
                    // An empty array gets five objects named after the field plus 0 to 4, e.g. a
                    // field slots gets slots0 to slots4.
                    if (field.FieldType == typeof(GameObject[]))
                        field.SetValue(component, Enumerable.Range(0, 5).Select(i => Named(component, field.Name + i, prefab)).ToArray());
                    else if (field.FieldType == typeof(GameObject))
                        field.SetValue(component, Named(component, field.Name, prefab));
                    else if (typeof(Component).IsAssignableFrom(field.FieldType))
                    {
                        GameObject go = Named(component, field.Name, prefab);
                        // Reuses a component of the field's type already on the found object and
                        // adds one only if there is none, so two fields naming one object share
                        // it.
                        field.SetValue(component, go.GetComponents<Component>().FirstOrDefault(field.FieldType.IsInstanceOfType) ?? go.AddComponent(field.FieldType));
                    }
                }
        }

        /// <summary>
        /// Resolves a field name. Outside prefabs, a truthy alias set through "=field" comes first,
        /// then the first object of that name in EngineLoop.Objects. Failing both, or inside a
        /// prefab, it takes the child of that name below the component's own object.
        /// </summary>
        static GameObject Named(Component component, string name, Transform prefab)
        {
            GameObject found = prefab != null ? null : aliases.TryGetValue(name, out GameObject alias) && alias ? alias
                : EngineLoop.Objects.FirstOrDefault(go => go.name == name);
            return found ?? component.transform.Find(name).gameObject;
        }
    }
}
