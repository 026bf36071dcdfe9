// Stand-in for the Xbox LIVE services of XNA 3.1 (Microsoft.Xna.Framework.GamerServices):
// sign-in and avatars. Nobody is ever signed in here, a random avatar description is a plain
// value, and the avatar renderer keeps its matrices and bones but draws nothing.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Microsoft.Xna.Framework.GamerServices
{
    /// <summary>
    /// The component that pumps the gamer services; there are none to pump here.
    /// </summary>
    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game) : base(game)
        {
        }
    }

    public abstract class Gamer
    {
        static readonly SignedInGamerCollection signedInGamers = new SignedInGamerCollection();

        /// <summary>
        /// The gamers signed in on this machine: none.
        /// </summary>
        public static SignedInGamerCollection SignedInGamers { get { return signedInGamers; } }

        public string Gamertag { get; protected set; }
    }

    public sealed class SignedInGamer : Gamer
    {
        public AvatarDescription Avatar { get; internal set; }
    }

    public sealed class SignedInGamerCollection
    {
        readonly Dictionary<PlayerIndex, SignedInGamer> gamers = new Dictionary<PlayerIndex, SignedInGamer>();

        public SignedInGamer this[PlayerIndex index]
        {
            get
            {
                SignedInGamer gamer;
                return gamers.TryGetValue(index, out gamer) ? gamer : null;
            }
        }
    }

    /// <summary>
    /// An avatar's look. The stand-in keeps the description bytes a real one would carry.
    /// </summary>
    public sealed class AvatarDescription
    {
        static readonly Random random = new Random();
        readonly byte[] description;

        public AvatarDescription(byte[] data)
        {
            description = data;
        }

        public byte[] Description { get { return description; } }

        public bool IsValid { get { return description != null && description.Length > 0; } }

        public static AvatarDescription CreateRandom()
        {
            byte[] data = new byte[1021];
            lock (random)
            {
                random.NextBytes(data);
            }
            return new AvatarDescription(data);
        }
    }

    /// <summary>
    /// The avatar's face. Nothing is drawn here, so it is only carried to Draw.
    /// </summary>
    public class AvatarExpression
    {
    }

    /// <summary>
    /// Renders an avatar on the Xbox. The stand-in keeps World, View, Projection and the last
    /// bones and expression it was given, and draws nothing.
    /// </summary>
    public class AvatarRenderer : IDisposable
    {
        /// <summary>
        /// The number of bones in an avatar's skeleton.
        /// </summary>
        public const int BoneCount = 71;

        public AvatarRenderer(AvatarDescription avatarDescription)
        {
            if (avatarDescription == null)
                throw new ArgumentNullException("avatarDescription");
            AvatarDescription = avatarDescription;
            World = View = Projection = Matrix.Identity;
        }

        public AvatarDescription AvatarDescription { get; private set; }
        public Matrix World { get; set; }
        public Matrix View { get; set; }
        public Matrix Projection { get; set; }
        public IList<Matrix> BoneTransforms { get; private set; }
        public AvatarExpression Expression { get; private set; }
        public bool IsDisposed { get; private set; }

        public void Draw(IList<Matrix> bones, AvatarExpression expression)
        {
            if (IsDisposed)
                throw new ObjectDisposedException("AvatarRenderer");
            BoneTransforms = bones;
            Expression = expression;
        }

        public void Dispose()
        {
            IsDisposed = true;
        }
    }
}
