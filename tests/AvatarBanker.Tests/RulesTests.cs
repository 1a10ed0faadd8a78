/*
 * Checks three rules that need no game window. The first is that PlayerScores merges entries with
 * the same player name and keeps different names apart. The second is that TextHelper wraps text
 * at a width without losing words and reports line statistics. The third is that the custom avatar
 * animation player applies keyframes, then stops at its length or wraps when looping.
 */
using System;
using System.Collections.Generic;
using CustomAvatarAnimation;
using Microsoft.Xna.Framework;
using Xunit;

namespace AvatarBanker.Tests
{
    /// <summary>
    /// Rules the jobs rest on that need no window.
    /// </summary>
    public class RulesTests
    {
        [Fact]
        public void PlayerScoresAddsToTheSamePlayerAndKeepsOthersApart()
        {
            PlayerScores scores = new PlayerScores();

            scores.AddScore(new PlayerScore("Player1", PlayerScore.PlayerTypes.Player, 300) { FirstPlaces = 1 });
            scores.AddScore(new PlayerScore("Frank Lee", PlayerScore.PlayerTypes.AI, 500) { SecondPlaces = 1 });
            // Player1 again with -100 must merge into the existing entry, giving 300 + -100 = 200
            // with the place counts summed, and leaving two entries in all.
            scores.AddScore(new PlayerScore("Player1", PlayerScore.PlayerTypes.Player, -100) { ThirdPlaces = 1 });

            PlayerScore player1 = scores.GetScore("Player1");
            Assert.Equal(2, scores.Scores.Count);
            Assert.Equal(200, player1.Score);
            Assert.Equal(new[] { 1, 0, 1, 0 },
                         new[] { player1.FirstPlaces, player1.SecondPlaces, player1.ThirdPlaces, player1.FourthPlaces });
            // An unknown name yields null rather than a new entry.
            Assert.Null(scores.GetScore("Nobody"));

            // The entry with 500 sorts ahead of the merged 200.
            scores.Scores.Sort();
            Assert.Equal("Frank Lee", scores.Scores[0].Player);
        }

        [Fact]
        public void TextHelperWrapsAtTheWidthAndMeasuresTheLines()
        {
            string wrapped = TextHelper.WrapText("Play a new game of Avatar Bankers.", 20);

            Assert.All(wrapped.Split('\n'), line => Assert.True(line.Length <= 20, line));
            // Rejoining with spaces must restore the sentence, so wrapping may only turn spaces
            // into newlines.
            Assert.Equal("Play a new game of Avatar Bankers.", wrapped.Replace('\n', ' '));

            int longestLine, numberOfLines;
            string longestLineValue;
            // The lines have lengths 2, 4 and 3, so the longest is 4 ("abcd") across 3 lines.
            TextHelper.StringData("ab\nabcd\nabc", out longestLine, out numberOfLines, out longestLineValue);

            Assert.Equal(4, longestLine);
            Assert.Equal(3, numberOfLines);
            Assert.Equal("abcd", longestLineValue);
        }

        [Fact]
        public void CustomAnimationPlayerStopsAtItsLengthOrWrapsWhenLooping()
        {
            Matrix lifted = Matrix.CreateTranslation(0, 1, 0);
            List<AvatarKeyFrame> keyframes = new List<AvatarKeyFrame>
            {
                new AvatarKeyFrame(3, TimeSpan.Zero, Matrix.Identity),
                new AvatarKeyFrame(3, TimeSpan.FromSeconds(0.5), lifted),
            };
            CustomAvatarAnimationPlayer player = new CustomAvatarAnimationPlayer("Run", TimeSpan.FromSeconds(1), keyframes);

            player.Update(TimeSpan.FromSeconds(0.25), false);
            // At 0.25 s only the key at zero has been reached.
            Assert.Equal(Matrix.Identity, player.BoneTransforms[3]);

            player.Update(TimeSpan.FromSeconds(0.5), false);
            // Position is now 0.25 + 0.5 = 0.75 s, past the 0.5 s key.
            Assert.Equal(lifted, player.BoneTransforms[3]);

            player.Update(TimeSpan.FromSeconds(2), false);
            // Without looping, a further 2 s is clamped to the 1 s length.
            Assert.Equal(player.Length, player.CurrentPosition);

            player.CurrentPosition = TimeSpan.Zero;
            // Looping from zero, 1.25 s wraps to 0.25 s, which is before the lifted key.
            player.Update(TimeSpan.FromSeconds(1.25), true);
            Assert.Equal(TimeSpan.FromSeconds(0.25), player.CurrentPosition);
            Assert.Equal(Matrix.Identity, player.BoneTransforms[3]);
            // Bones without keyframes still occupy slots, 71 in all.
            Assert.Equal(71, player.BoneTransforms.Count);
        }
    }
}
