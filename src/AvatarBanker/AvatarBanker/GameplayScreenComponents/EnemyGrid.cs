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
        public const int NUMROWS = 5;
        public const int NUMCOLS = 10;
        

        public static Vector2 StartPosition = Vector2.Zero;
        public bool MoveRight = true;

        public EnemyParticipant[,] Participants = new EnemyParticipant[NUMROWS, NUMCOLS];
    }

}
