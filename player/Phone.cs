// What the phone shows outside the game's objects: its message boxes, its share sheet, the address it
// opens and Google Play's achievements screen. The player prints them after the command that opened them.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace CardCrawl.Player
{
    public static class Phone
    {
        static int messages, shares, urls, achievementScreens;

        /// <summary>Lines for what the phone showed since the last call.</summary>
        public static List<string> News()
        {
            var lines = new List<string>();
            lines.AddRange(AndroidMessage.shown.Skip(messages).Select(m => "phone shows a message: \"" + m.title + "\" \"" + m.message + "\""));
            lines.AddRange(AndroidSocialGate.shares.Skip(shares)
                .Select(s => "phone shows the share sheet: \"" + s.caption + "\" \"" + s.message + "\"" + (s.texture ? " with an image" : "")));
            lines.AddRange(Application.openedUrls.Skip(urls).Select(url => "phone opens " + url));
            messages = AndroidMessage.shown.Count;
            shares = AndroidSocialGate.shares.Count;
            urls = Application.openedUrls.Count;
            for (int shown = GooglePlayManager.HasInstance ? GooglePlayManager.Instance.achievementsUIShown : 0; achievementScreens < shown; achievementScreens++)
            {
                lines.Add("phone shows the achievements:");
                lines.AddRange(GooglePlayManager.Instance.Achievements.Select(a => "  " + a.id + (a.state == GPAchievementState.STATE_UNLOCKED ? " unlocked" : " locked")));
            }
            return lines;
        }
    }
}
