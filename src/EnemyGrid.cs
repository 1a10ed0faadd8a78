/*
 * Holds enemy data: each participant stores a card index, an alive flag and a position, and the
 * grid keeps participants in a ROWS by COLS array alongside spacing constants and a horizontal
 * direction flag.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace AvatarBanker
{
    public class EnemyParticipant
    {
        public int CardIndex;
        public bool Alive = true;
        public Vector2 Position = Vector2.Zero;
    }
    public class EnemyGrid
    {
        public const float GAPBETWEENENEMIES = 5;
        public const float XSEPARATION = GAPBETWEENENEMIES;
        public const float YSEPARATION = GAPBETWEENENEMIES;
        public const int ROWS = 5;
        public const int COLS = 10;
        public const int TYPES_OF_BANKERS_POSSIBLE = 5;
        

        public static Vector2 StartPosition = Vector2.Zero;
        public bool MoveRight = true;

        /// <summary>
        /// Every slot starts null, and this class creates no participants itself.
        /// </summary>
        public EnemyParticipant[,] Participants = new EnemyParticipant[ROWS, COLS];
    }

}
