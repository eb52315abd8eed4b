/*
 * Sets up Google Play Games on Start, signs the user in, and keeps the result in authenticated,
 * which gates every call that talks to the platform: achievement progress, scores, and the
 * achievements and leaderboard screens. Reports are sent without checking their result. Unlocking
 * an achievement also asks master for its achievement count and sends an event through
 * master.facebook at the counts 1, 3, 6 and 9.
 */
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SocialPlatforms;

public class PlayGamesHandler : MonoBehaviour
{
    public bool authenticated;
    public UIHandler ui;
    public Master master;

    private void Start()
    {
        // The configuration must be passed to InitializeInstance before Activate, so the builder
        // and these calls stay in this order.
        PlayGamesClientConfiguration config = new PlayGamesClientConfiguration.Builder()
             .RequestEmail()
                .Build();
        PlayGamesPlatform.InitializeInstance(config);
        // Activate the Play Games platform. This will make it the default
        // implementation of Social.Active
        PlayGamesPlatform.Activate();
        // Sign in to Google Play Games
        SignIn();
    }

    void SignIn()
    {
        // Authenticate answers through a callback, so authenticated stays false until it returns;
        // on failure it stays false and this class never retries.
        Social.localUser.Authenticate((bool success) => {
            if (success)
            {
                authenticated = true;
                PlayGamesPlatform.Instance.SetGravityForPopups(Gravity.TOP);
            }
        });
    }

    public void UnlockAchievement(string id) 
    {
        if (authenticated)
        {
            Social.ReportProgress(id, 100f, (bool success) => {
            });
        }
        
        // Milestone events are sent whether or not the player is signed in, and only when the
        // count equals a milestone exactly, so a count of 4 or 5 logs nothing.
        var count = master.CountAchievements();
        if(count == 1)
        {
            var log = new Dictionary<string, object>();
            log["one_achievement"] = true;
            master.facebook.LogEvent("One Achievement Unlocked", 1, log);
        }
        else if(count == 3)
        {
            var log = new Dictionary<string, object>();
            log["three_achievements"] = true;
            master.facebook.LogEvent("Three Achievements Unlocked", 1, log);
        }
        else if(count == 6)
        {
            var log = new Dictionary<string, object>();
            log["six_achievements"] = true;
            master.facebook.LogEvent("Six Achievements Unlocked", 1, log);
        }
        else if(count == 9)
        {
            var log = new Dictionary<string, object>();
            log["nine_achievements"] = true;
            master.facebook.LogEvent("Nine Achievements Unlocked", 1, log);
        }
    }

    public void AddScoreToLeaderboard(string leaderboardID, long score)
    {
        if (authenticated)
        {
            Social.ReportScore(score, leaderboardID, (bool success) => {
            }); 
        }
    }

    public void OpenAchievements()
    {
        if (authenticated)
            Social.ShowAchievementsUI();
        else
            ui.Message("You're not connected to Google Play.", 1);
    }

    public void OpenLeaderboard()
    {
        if (authenticated)
            Social.ShowLeaderboardUI();
        else
            ui.Message("You're not connected to Google Play.", 1);
    }
}
