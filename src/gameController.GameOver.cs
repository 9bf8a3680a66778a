/*
 * Ends and restarts a run of the card game inside the gameController partial class. CoPlayerDeath
 * plays the death effects and then calls GameOver with "loose". GameOver clears the saved-state
 * flag, checks Google Play achievements outside custom and playtest modes, locks input and starts
 * CoGameOver. CoGameOver updates statistics and quest counters in ObscuredPrefs, fades and
 * despawns the cards, destroys the "Pool" pool, unloads swf animations and opens the result menu
 * for the game mode. RestartGame fades the table, resets the run's fields to their starting values
 * and calls Start again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;
using PathologicalGames;
using pumpkin.swf;
using UnityEngine;

public partial class gameController : MonoBehaviour
{
    /// <summary>
    /// Spawns the potion particle from the "Pool" pool at the target's local position on the table,
    /// sorts it 12 above the next highest layer so it draws over the cards, and despawns it after
    /// two seconds.
    /// </summary>
    private IEnumerator CreatePotionParticleAt(GameObject target)
    {
        GameObject part = PoolManager.Pools["Pool"].Spawn("potionParticleRetina").gameObject;
        part.transform.parent = tableObj.transform;
        part.transform.localScale = new Vector3(1f, 1f, 1f);
        part.transform.localPosition = target.transform.localPosition;
        // The +12 offset puts the effect above the value GetNextHighestSortLayer returns, and
        // UpdateOrder is called after the order is set.
        part.GetComponent<SortingLayerExposed>().order = GetNextHighestSortLayer() + 12;
        part.GetComponent<SortingLayerExposed>().UpdateOrder();
        yield return new WaitForSeconds(2f);
        // Despawn puts the particle back under the pool's own transform, undoing the tableObj
        // parent set above.
        PoolManager.Pools["Pool"].Despawn(part.transform, PoolManager.Pools["Pool"].transform);
    }

    /// <summary>
    /// Same spawn, sort and despawn pattern as the potion particle, using the coin particle prefab.
    /// </summary>
    private IEnumerator CreateCoinParticleAt(GameObject target)
    {
        GameObject part = PoolManager.Pools["Pool"].Spawn("coinParticleRetina").gameObject;
        part.transform.parent = tableObj.transform;
        part.transform.localScale = new Vector3(1f, 1f, 1f);
        part.transform.localPosition = target.transform.localPosition;
        part.GetComponent<SortingLayerExposed>().order = GetNextHighestSortLayer() + 12;
        part.GetComponent<SortingLayerExposed>().UpdateOrder();
        yield return new WaitForSeconds(2f);
        PoolManager.Pools["Pool"].Despawn(part.transform, PoolManager.Pools["Pool"].transform);
    }

    /// <summary>
    /// Works like CoSpawnSpecialCardParticleAtCard but also fades the target card and records it
    /// with AddCardToRemovedCards before the wait, so the card counts as removed while the effect
    /// is still playing.
    /// </summary>
    private IEnumerator ActivateSpecialCard(GameObject target)
    {
        GameObject part = PoolManager.Pools["Pool"].Spawn("specialParticle").gameObject;
        part.transform.parent = tableObj.transform;
        part.transform.localScale = new Vector3(1f, 1f, 1f);
        part.transform.localPosition = target.transform.localPosition;
        part.GetComponent<SortingLayerExposed>().order = GetNextHighestSortLayer() + 12;
        part.GetComponent<SortingLayerExposed>().UpdateOrder();
        AudioController.Play("magic");
        target.GetComponent<cardData>().FadeOut(false);
        AddCardToRemovedCards(target);
        yield return new WaitForSeconds(2f);
        PoolManager.Pools["Pool"].Despawn(part.transform, PoolManager.Pools["Pool"].transform);
    }

    /// <summary>
    /// Plays the special particle and the "magic" sound at the card without removing the card.
    /// </summary>
    private IEnumerator CoSpawnSpecialCardParticleAtCard(GameObject target)
    {
        GameObject part = PoolManager.Pools["Pool"].Spawn("specialParticle").gameObject;
        part.transform.parent = tableObj.transform;
        part.transform.localScale = new Vector3(1f, 1f, 1f);
        part.transform.localPosition = target.transform.localPosition;
        part.GetComponent<SortingLayerExposed>().order = GetNextHighestSortLayer() + 12;
        part.GetComponent<SortingLayerExposed>().UpdateOrder();
        AudioController.Play("magic");
        yield return new WaitForSeconds(2f);
        PoolManager.Pools["Pool"].Despawn(part.transform, PoolManager.Pools["Pool"].transform);
    }

    /// <summary>
    /// The result is compared only against "win"; any other string, such as the "loose" that
    /// CoPlayerDeath passes, counts as a loss.
    /// </summary>
    private IEnumerator CoGameOver(string result)
    {
        bool isWin = false;
        if (result == "win")
        {
            isWin = true;
        }
        statisticTracker.UpdateStatistic(ObscuredPrefs.GetString("gameMode"), isWin);
        // With dealer 1, and energy save off, the emission rate of every child of the three flame
        // groups is set to zero, so no new particles spawn and the existing ones run out their
        // lifetime.
        if (activeDealer == 1 && !ObscuredPrefs.GetBool("energySave"))
        {
            foreach (Transform child in GameObject.Find("alchiFlameParticles").transform)
            {
                ParticleSystem.EmissionModule emission = child.gameObject.GetComponent<ParticleSystem>().emission;
                emission.rate = new ParticleSystem.MinMaxCurve(0f);
            }
            foreach (Transform child in GameObject.Find("alchiFlameRight").transform)
            {
                ParticleSystem.EmissionModule emission = child.gameObject.GetComponent<ParticleSystem>().emission;
                emission.rate = new ParticleSystem.MinMaxCurve(0f);
            }
            foreach (Transform child in GameObject.Find("alchiFlameLeft").transform)
            {
                ParticleSystem.EmissionModule emission = child.gameObject.GetComponent<ParticleSystem>().emission;
                emission.rate = new ParticleSystem.MinMaxCurve(0f);
            }
        }
        // Four quest blocks follow, and each is skipped in custom and playtest modes. A win that
        // meets the block's condition raises a stored counter, and once that counter reaches 10
        // the quest flag is set and its box is shown. Example: a win with gold 101 moves
        // gamesWonOver100 from 9 to 10, so dealerQuestBottomDone1 becomes true and
        // DisplayQuestBox(true, false, 1) runs.
        if (ObscuredPrefs.GetString("gameMode") != "custom" && ObscuredPrefs.GetString("gameMode") != "playtest")
        {
            // The comparison is strict, so a win with exactly 100 gold does not count.
            if (gold > 100 && isWin)
            {
                ObscuredPrefs.SetInt("gamesWonOver100", ObscuredPrefs.GetInt("gamesWonOver100") + 1);
                ObscuredPrefs.Save();
            }
            // This check reads the stored counter, not this game's result, so it also runs after a
            // loss; the Done flag keeps the box from showing a second time.
            if (!ObscuredPrefs.GetBool("dealerQuestBottomDone1") && ObscuredPrefs.GetInt("gamesWonOver100") >= 10)
            {
                ObscuredPrefs.SetBool("dealerQuestBottomDone1", true);
                ObscuredPrefs.Save();
                DisplayQuestBox(true, false, 1);
            }
        }
        if (ObscuredPrefs.GetString("gameMode") != "custom" && ObscuredPrefs.GetString("gameMode") != "playtest")
        {
            // A win with more than 120 gold also meets the over-100 block above, so one game can
            // raise both counters.
            if (gold > 120 && isWin)
            {
                ObscuredPrefs.SetInt("gamesWonOver120", ObscuredPrefs.GetInt("gamesWonOver120") + 1);
                ObscuredPrefs.Save();
            }
            if (!ObscuredPrefs.GetBool("dealerQuestBottomDone2") && ObscuredPrefs.GetInt("gamesWonOver120") >= 10)
            {
                ObscuredPrefs.SetBool("dealerQuestBottomDone2", true);
                ObscuredPrefs.Save();
                DisplayQuestBox(true, false, 2);
            }
        }
        if (ObscuredPrefs.GetString("gameMode") != "custom" && ObscuredPrefs.GetString("gameMode") != "playtest")
        {
            // abilityCardUsed is cleared in CoRestartGame, so it only reflects the current run.
            if (!abilityCardUsed && isWin)
            {
                ObscuredPrefs.SetInt("gamesWonWithoutAbility", ObscuredPrefs.GetInt("gamesWonWithoutAbility") + 1);
                ObscuredPrefs.Save();
            }
            if (!ObscuredPrefs.GetBool("avatarQuestBottomDone1") && ObscuredPrefs.GetInt("gamesWonWithoutAbility") >= 10)
            {
                ObscuredPrefs.SetBool("avatarQuestBottomDone1", true);
                ObscuredPrefs.Save();
                DisplayQuestBox(false, false, 1);
            }
        }
        if (ObscuredPrefs.GetString("gameMode") != "custom" && ObscuredPrefs.GetString("gameMode") != "playtest")
        {
            // Strict comparison: a win with exactly 20 health does not count.
            if (isWin && health > 20)
            {
                ObscuredPrefs.SetInt("gamesWonWithMoreThan20Life", ObscuredPrefs.GetInt("gamesWonWithMoreThan20Life") + 1);
                ObscuredPrefs.Save();
            }
            if (!ObscuredPrefs.GetBool("avatarQuestBottomDone3") && ObscuredPrefs.GetInt("gamesWonWithMoreThan20Life") >= 10)
            {
                ObscuredPrefs.SetBool("avatarQuestBottomDone3", true);
                ObscuredPrefs.Save();
                DisplayQuestBox(false, false, 3);
            }
        }
        // The waits stagger the teardown. The player card fades first, then each card fades 0.1 s
        // after the last, and only then is anything despawned.
        yield return new WaitForSeconds(1f);
        if (playerCard)
        {
            playerCard.GetComponent<playerCardController>().FadeOut();
        }
        yield return new WaitForSeconds(0.3f);
        Destroy(playerCard);
        // The cards are collected once by tag, so the same array is faded and then despawned; with
        // 20 cards the fade loop alone takes 2 s.
        GameObject[] cards = GameObject.FindGameObjectsWithTag("card");
        foreach (GameObject card in cards)
        {
            card.GetComponent<cardData>().FadeOut(true);
            yield return new WaitForSeconds(0.1f);
        }
        yield return new WaitForSeconds(0.2f);
        foreach (GameObject card in cards)
        {
            PoolManager.Pools["Pool"].Despawn(card.transform, PoolManager.Pools["Pool"].transform);
        }
        // Destroying the whole pool comes after every despawn above. The particle coroutines look
        // up the pool by the name "Pool".
        PoolManager.Pools.Destroy("Pool");
        pool = null;
        // Collection-card instances are found by their "(Clone)" names and destroyed only if they
        // are present.
        if (GameObject.Find("collectionCardSpecial(Clone)"))
        {
            Destroy(GameObject.Find("collectionCardSpecial(Clone)"));
        }
        if (GameObject.Find("collectionCardSpecial2(Clone)"))
        {
            Destroy(GameObject.Find("collectionCardSpecial2(Clone)"));
        }
        if (GameObject.Find("collectionCards(Clone)"))
        {
            Destroy(GameObject.Find("collectionCards(Clone)"));
        }
        // The active avatar index is checked against the comma-separated unlocked list, and if its
        // entry isn't "1" the index falls back to 0. Example: activeAvatar 2 with "1,1,0" finds
        // "0", so avatar0.swf is the one unloaded.
        int activeAvatar = ObscuredPrefs.GetInt("activeAvatar");
        List<string> unlockedAvatars = ObscuredPrefs.GetString("unlockedAvatars").Split(',').ToList();
        if (unlockedAvatars[activeAvatar] != "1")
        {
            activeAvatar = 0;
        }
        MovieClipPlayer.unloadSwf("_Animations/smokePuff.swf");
        MovieClipPlayer.unloadSwf("_Animations/specialFx.swf");
        MovieClipPlayer.unloadSwf("_Animations/playerDie_02.swf");
        MovieClipPlayer.unloadSwf("_Animations/avatar" + activeAvatar + ".swf");
        yield return new WaitForSeconds(0.2f);
        // Runs after the swfs are unloaded and the pool is destroyed, so those assets are no
        // longer referenced by them.
        Resources.UnloadUnusedAssets();
        yield return new WaitForSeconds(0.1f);
        // The keeper reacts against the player: a win plays "evilstare" and anything else plays
        // "joy".
        if (result == "win")
        {
            keeper.PlayAnimation("evilstare");
        }
        else
        {
            keeper.PlayAnimation("joy");
        }
        // Energy-save mode skips this one-second pause.
        if (!ObscuredPrefs.GetBool("energySave"))
        {
            yield return new WaitForSeconds(1f);
        }
        // Every finished game raises androidUnlockCounter. While androidIsUnlocked is false, the
        // fifth game resets the counter to 0, turns off the colliders of all "button"-tagged
        // objects and opens the unlock info menu. Example: a counter of 4 becomes 5, so the menu
        // opens, and the next one comes five games later.
        CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.SetInt("androidUnlockCounter", CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetInt("androidUnlockCounter") + 1);
        CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.Save();
        print("Unlock Counter " + CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetInt("androidUnlockCounter"));
        if (!CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetBool("androidIsUnlocked") && CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetInt("androidUnlockCounter") >= 5)
        {
            CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.SetInt("androidUnlockCounter", 0);
            CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.Save();
            GameObject[] array2 = GameObject.FindGameObjectsWithTag("button");
            foreach (GameObject button in array2)
            {
                button.GetComponent<BoxCollider>().enabled = false;
            }
            GameObject androidUnlockMenu = UnityEngine.Object.Instantiate(Resources.Load("androidUnlockInfoMenu")) as GameObject;
            androidUnlockMenu.transform.parent = scalerObj.transform;
            androidUnlockMenu.transform.localScale = new Vector3(1f, 1f, 1f);
            androidUnlockMenu.transform.localPosition = new Vector3(0f, 1900f, 1f);
            androidUnlockMenu.GetComponent<androidUnlockInfoMenuController>().Setup();
            // Checks each frame until the menu object is destroyed; Unity's overloaded != reports
            // a destroyed object as null, so the result menu below waits until this menu closes.
            while (androidUnlockMenu != null)
            {
                yield return null;
            }
        }
        // The default is resultMenu under Layout. Daily, playtest and custom modes each pick their
        // own prefab under Scaler, and every variant is then renamed "resultMenu".
        string menu = "resultMenu";
        string parent = "Layout";
        if (ObscuredPrefs.GetString("gameMode") == "daily")
        {
            menu = "dailyResultMenu";
            parent = "Scaler";
        }
        if (ObscuredPrefs.GetString("gameMode") == "playtest")
        {
            menu = "playtestMenu";
            parent = "Scaler";
        }
        if (ObscuredPrefs.GetString("gameMode") == "custom")
        {
            menu = "customResultMenu";
            parent = "Scaler";
        }
        GameObject resultMenu = Instantiate(Resources.Load(menu)) as GameObject;
        resultMenu.transform.parent = GameObject.Find(parent).transform;
        resultMenu.transform.localScale = new Vector3(1f, 1f, 1f);
        resultMenu.name = "resultMenu";
        // The controller component read in each branch must match the prefab chosen above. Daily
        // passes dailySpecialCardsUsed, while playtest and custom pass specialCardsList.
        if (ObscuredPrefs.GetString("gameMode") == "daily")
        {
            resultMenu.GetComponent<dailyResultController>().result = result;
            resultMenu.GetComponent<dailyResultController>().finalScore = gold;
            resultMenu.GetComponent<dailyResultController>().specialCardsUsed = dailySpecialCardsUsed.ToArray();
            resultMenu.GetComponent<dailyResultController>().StartResult();
        }
        else if (ObscuredPrefs.GetString("gameMode") == "playtest")
        {
            resultMenu.GetComponent<playtestMenuController>().result = result;
            resultMenu.GetComponent<playtestMenuController>().finalScore = gold;
            resultMenu.GetComponent<playtestMenuController>().specialCardsUsed = specialCardsList.ToArray();
            resultMenu.GetComponent<playtestMenuController>().StartResult();
        }
        else if (ObscuredPrefs.GetString("gameMode") == "custom")
        {
            resultMenu.GetComponent<customResultController>().result = result;
            resultMenu.GetComponent<customResultController>().finalScore = gold;
            resultMenu.GetComponent<customResultController>().specialCardsUsed = specialCardsList.ToArray();
            resultMenu.GetComponent<customResultController>().StartResult();
        }
        else
        {
            // Only the standard result menu gets an explicit local position, and it receives no
            // score or card list.
            resultMenu.transform.localPosition = new Vector3(0f, 1030f, 0f);
            resultMenu.GetComponent<resultController>().result = result;
            resultMenu.GetComponent<resultController>().StartResult();
        }
    }

    /// <summary>
    /// Only wins reach Google Play. The achievement list loads asynchronously and
    /// OnAchivmentsLoaded does the unlocking when it arrives, so it reads gold, health and
    /// abilityCardUsed at that later time.
    /// </summary>
    private void CheckAchievements(string result)
    {
        if (result == "win")
        {
            if (!ObscuredPrefs.GetBool("isAmazon") && !ObscuredPrefs.GetBool("hasLoggedOut") && GooglePlayConnection.State == GPConnectionState.STATE_CONNECTED)
            {
                // The handler is subscribed before the load starts and removes itself in the
                // callback, so a completed load leaves no subscription behind.
                GooglePlayManager.ActionAchievementsLoaded += OnAchivmentsLoaded;
                GooglePlayManager.Instance.LoadAchievements();
            }
            ObscuredPrefs.Save();
        }
    }

    private void OnAchivmentsLoaded(GooglePlayResult result)
    {
        // Unsubscribes before the success check, so even a failed load removes the handler.
        GooglePlayManager.ActionAchievementsLoaded -= OnAchivmentsLoaded;
        string cardPowerAch = "ACHIEVEMENT_ID_1";
        string tavernAwardAch = "ACHIEVEMENT_ID_2";
        string adventurerAch = "ACHIEVEMENT_ID_3";
        string adClapAch = "ACHIEVEMENT_ID_4";
        string adSniperAch = "ACHIEVEMENT_ID_5";
        string adNoiceAch = "ACHIEVEMENT_ID_6";
        if (!result.isSuccess)
        {
            return;
        }
        // Each loaded achievement is fetched again by id and compared with the six ids, and any
        // match that is still locked and meets its condition is unlocked. Example: with gold 90
        // and health 2, the second and fifth ids unlock, while the third (gold 100 or more) and
        // the fourth (health 13 or more) do not.
        foreach (GPAchievement a in GooglePlayManager.Instance.Achievements)
        {
            GPAchievement achievement = GooglePlayManager.Instance.GetAchievement(a.Id);
            // The first id has no condition beyond the win that triggered the load.
            if (achievement.id == cardPowerAch && achievement.state != GPAchievementState.STATE_UNLOCKED)
            {
                GooglePlayManager.Instance.UnlockAchievementById(cardPowerAch);
            }
            if (achievement.id == tavernAwardAch && gold >= 80 && achievement.state != GPAchievementState.STATE_UNLOCKED)
            {
                GooglePlayManager.Instance.UnlockAchievementById(tavernAwardAch);
            }
            if (achievement.id == adventurerAch && gold >= 100 && achievement.state != GPAchievementState.STATE_UNLOCKED)
            {
                GooglePlayManager.Instance.UnlockAchievementById(adventurerAch);
            }
            if (achievement.id == adClapAch && health >= 13 && achievement.state != GPAchievementState.STATE_UNLOCKED)
            {
                GooglePlayManager.Instance.UnlockAchievementById(adClapAch);
            }
            if (achievement.id == adSniperAch && health <= 3 && achievement.state != GPAchievementState.STATE_UNLOCKED)
            {
                GooglePlayManager.Instance.UnlockAchievementById(adSniperAch);
            }
            if (achievement.id == adNoiceAch && !abilityCardUsed && achievement.state != GPAchievementState.STATE_UNLOCKED)
            {
                GooglePlayManager.Instance.UnlockAchievementById(adNoiceAch);
            }
        }
    }

    /// <summary>
    /// Sets the saved-state flag for the current game mode to false first. It then turns off
    /// tapping, the pause button collider and every slot collider before handing over to
    /// CoGameOver.
    /// </summary>
    private void GameOver(string result)
    {
        ObscuredPrefs.SetBool("gameStateSaved" + ObscuredPrefs.GetString("gameMode"), false);
        ObscuredPrefs.Save();
        if (ObscuredPrefs.GetString("gameMode") != "custom" && ObscuredPrefs.GetString("gameMode") != "playtest")
        {
            CheckAchievements(result);
        }
        canTap = false;
        pauseBtnObj.GetComponent<BoxCollider>().enabled = false;
        // Slides the pause button to local position (475, 310) with an ease-in-back over 0.5 s.
        iTween.MoveTo(pauseBtnObj, iTween.Hash("x", 475, "y", 310, "islocal", true, "easeType", iTween.EaseType.easeInBack, "time", 0.5f));
        foreach (GameObject slot in GameObject.FindGameObjectsWithTag("slot"))
        {
            slot.GetComponent<BoxCollider>().enabled = false;
        }
        StartCoroutine(CoGameOver(result));
    }

    /// <summary>
    /// The restart runs as a coroutine because it waits on the card fades.
    /// </summary>
    public void RestartGame()
    {
        StartCoroutine(CoRestartGame());
    }

    /// <summary>
    /// Clears the saved-state flag before any wait, plays the death sequence and ends with
    /// GameOver("loose").
    /// </summary>
    private IEnumerator CoPlayerDeath()
    {
        ObscuredPrefs.SetBool("gameStateSaved" + ObscuredPrefs.GetString("gameMode"), false);
        ObscuredPrefs.Save();
        // In delve mode the current score is copied to tempDelveScore, then delveScore drops by
        // one but never below 1. Example: 3 becomes 2 with a temp of 3, and 1 stays at 1.
        if (ObscuredPrefs.GetString("gameMode") == "delve")
        {
            ObscuredPrefs.SetInt("tempDelveScore", ObscuredPrefs.GetInt("delveScore"));
            if (ObscuredPrefs.GetInt("delveScore") > 1)
            {
                ObscuredPrefs.SetInt("delveScore", ObscuredPrefs.GetInt("delveScore") - 1);
            }
            ObscuredPrefs.Save();
        }
        canTap = false;
        pauseBtnObj.GetComponent<BoxCollider>().enabled = false;
        yield return new WaitForSeconds(1f);
        AudioController.Play("playerDie");
        iTween.MoveTo(playerCard, iTween.Hash("x", playerCard.transform.localPosition.x, "y", playerCard.transform.localPosition.y + 50f, "z", 1, "islocal", true, "easeType", iTween.EaseType.easeOutQuad, "time", 0.3f));
        // The int overload of Random.Range excludes the upper bound, so rand is 1 or 2 and the
        // card tilts by +3 or -3 degrees with equal chance.
        int rand = UnityEngine.Random.Range(1, 3);
        int rotate = -3;
        if (rand == 1)
        {
            rotate = 3;
        }
        iTween.RotateTo(playerCard, iTween.Hash("z", rotate, "islocal", true, "easeType", iTween.EaseType.easeOutQuad, "time", 0.3f));
        iTween.ScaleTo(playerCard, iTween.Hash("x", 1.05f, "y", 1.05f, "z", 1, "islocal", true, "easeType", iTween.EaseType.easeOutBounce, "time", 0.3f));
        yield return new WaitForSeconds(0.4f);
        StartCoroutine(Shake(8f, 1f));
        GameObject DeathMask = Instantiate(Resources.Load("playerDeathMask")) as GameObject;
        DeathMask.transform.parent = tableObj.transform;
        DeathMask.transform.localScale = new Vector3(1f, 1f, 1f);
        // The mask starts 200 units above the player card and the tween below moves it to 250
        // units below over one second.
        DeathMask.transform.localPosition = new Vector3(playerCard.transform.localPosition.x, playerCard.transform.localPosition.y + 200f, 1f);
        GameObject DeathParticles = DeathMask.transform.Find("DeathParticles").gameObject;
        // Three children of DeathParticles are turned off, so only the remaining children emit.
        DeathParticles.transform.Find("glow").gameObject.SetActive(false);
        DeathParticles.transform.Find("card").gameObject.SetActive(false);
        DeathParticles.transform.Find("flames").gameObject.SetActive(false);
        iTween.MoveTo(DeathMask, iTween.Hash("x", playerCard.transform.localPosition.x, "y", playerCard.transform.localPosition.y - 250f, "z", 1, "islocal", true, "easeType", iTween.EaseType.easeInOutQuad, "time", 1f));
        yield return new WaitForSeconds(0.5f);
        GameObject DeathAnim = Instantiate(Resources.Load("playerDeathSkullAnim")) as GameObject;
        DeathAnim.transform.parent = tableObj.transform;
        DeathAnim.transform.localScale = new Vector3(1f, 1f, 1f);
        DeathAnim.transform.position = new Vector3(playerCard.transform.position.x, playerCard.transform.position.y, 1f);
        yield return new WaitForSeconds(0.4f);
        // DeathParticles is moved to scalerObj so that destroying DeathMask later doesn't take it
        // along. Its emission is then stopped so the particles run out, and it is destroyed one
        // second after GameOver.
        DeathParticles.transform.parent = scalerObj.transform;
        foreach (Transform child in DeathParticles.transform)
        {
            ParticleSystem.EmissionModule emission = child.gameObject.GetComponent<ParticleSystem>().emission;
            emission.rate = new ParticleSystem.MinMaxCurve(0f);
        }
        yield return new WaitForSeconds(1f);
        Destroy(playerCard);
        Destroy(DeathAnim);
        Destroy(DeathMask);
        // GameOver starts CoGameOver, which runs alongside the rest of this coroutine.
        GameOver("loose");
        yield return new WaitForSeconds(1f);
        Destroy(DeathParticles);
    }

    /// <summary>
    /// Fades and despawns the cards like CoGameOver but skips null entries, then resets the run
    /// state and calls Start to set up a new game.
    /// </summary>
    private IEnumerator CoRestartGame()
    {
        print("restart sgame");
        GameObject[] cards = GameObject.FindGameObjectsWithTag("card");
        foreach (GameObject card in cards)
        {
            if (card != null)
            {
                print(card.name);
            }
        }
        // With no cards, the fade waits and the despawn loop are skipped entirely.
        if (cards.Length > 0)
        {
            foreach (GameObject card in cards)
            {
                if (card != null)
                {
                    card.GetComponent<cardData>().FadeOut(true);
                    yield return new WaitForSeconds(0.1f);
                }
            }
            yield return new WaitForSeconds(0.2f);
            foreach (GameObject card in cards)
            {
                if (card != null)
                {
                    PoolManager.Pools["Pool"].Despawn(card.transform, PoolManager.Pools["Pool"].transform);
                }
            }
        }
        // The player card fade and its wait only happen if the card still exists.
        if (playerCard)
        {
            playerCard.GetComponent<playerCardController>().FadeOut();
            yield return new WaitForSeconds(0.3f);
            Destroy(playerCard);
        }
        Resources.UnloadUnusedAssets();
        yield return new WaitForSeconds(0.5f);
        CheckTexturesLoaded.Show();
        keeper.PlayAnimation("drink");
        // The run state goes back to its starting values: 13 health and max health, no gold, room
        // 1, a redraw cost of 5, empty hand and equip slots, and the four Active counters at zero.
        health = 13;
        maxHealth = 13;
        gold = 0;
        room = 1;
        redrawCost = 5;
        damageTakenThisTurn = 0;
        headhuntAmount = 0;
        resetDamageTaken = true;
        firstDeal = true;
        leftHand = null;
        rightHand = null;
        equip = null;
        abilityCardUsed = false;
        reviveActive = 0;
        frenzyActive = 0;
        bashActive = 0;
        reflectActive = 0;
        // The player button colliders are turned back on here.
        playerButton.GetComponent<BoxCollider>().enabled = true;
        playerLeftHandButton.GetComponent<BoxCollider>().enabled = true;
        playerRightHandButton.GetComponent<BoxCollider>().enabled = true;
        playerEquipHandButton.GetComponent<BoxCollider>().enabled = true;
        // The lists from the previous run are emptied so nothing carries over into the new game.
        statusIcons.Clear();
        specialCardsList.Clear();
        playedCardsToRemove.Clear();
        killedMonsters.Clear();
        cardsRemoved.Clear();
        cardsSold.Clear();
        textMainDisplay.GetComponent<TMPro.TMP_Text>().text = "0";
        UpdateDelveUI();
        pauseBtnObj.GetComponent<BoxCollider>().enabled = true;
        if (!ObscuredPrefs.GetBool("energySave"))
        {
            yield return new WaitForSeconds(4f);
        }
        // Only dealers other than 1 play the refill animation.
        if (activeDealer != 1)
        {
            keeper.PlayAnimation("gnomi_refill");
        }
        keeper.resetSchaum = true;
        // Start is called directly, after every field has been reset, so setup sees the fresh
        // values.
        Start();
    }
}
