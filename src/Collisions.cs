#region Using Statements
using System;
using Microsoft.Xna.Framework;
#endregion

namespace AvatarOrbitroid
{
    /// <summary>
    /// Bounding-sphere collision tests between BaseModels. A model with CollisionType.None or
    /// without a Model (the empty BaseModel) never collides; meshes that are not Active are left
    /// out.
    /// </summary>
    public class Collisions
    {
        #region Fields
        /// <summary>World spheres of the second model's meshes, reused between tests.</summary>
        BoundingSphere[] spheresB = new BoundingSphere[16];
        #endregion

        #region Tests
        /// <summary>
        /// Tests two models mesh by mesh. The whole spheres are tested first; when they meet,
        /// every active mesh of <paramref name="model_a"/> is tested against every active mesh of
        /// <paramref name="model_b"/>. Each model's CollisionData.MeshCollide[i] is set for its
        /// meshes that touch a mesh of the other, LastobjCollideMeshIndex[i] to the other's mesh
        /// (or -1), LastobjCollide to the other model and bCollisionDetected to the result.
        /// Returns true when any pair touches.
        /// </summary>
        public bool Check_BS_BS(BaseModel model_a, BaseModel model_b)
        {
            if (model_a == null || model_b == null)
                return false;

            ClearMeshCollide(model_a);
            ClearMeshCollide(model_b);

            bool hit = false;

            if (Collides(model_a) && Collides(model_b) &&
                model_a.GetBoundingSphere().Intersects(model_b.GetBoundingSphere()))
            {
                int countA = model_a.Meshes.Length;
                int countB = model_b.Meshes.Length;

                if (spheresB.Length < countB)
                    spheresB = new BoundingSphere[countB];
                for (int j = 0; j < countB; j++)
                    spheresB[j] = model_b.GetBoundingSphere(j);

                for (int i = 0; i < countA; i++)
                {
                    if (!model_a.Meshes[i].Active)
                        continue;

                    BoundingSphere sphereA = model_a.GetBoundingSphere(i);
                    for (int j = 0; j < countB; j++)
                    {
                        if (!model_b.Meshes[j].Active || !sphereA.Intersects(spheresB[j]))
                            continue;

                        hit = true;
                        Mark(model_a, i, j);
                        Mark(model_b, j, i);
                    }
                }
            }

            SetResult(model_a, model_b, hit);
            SetResult(model_b, model_a, hit);
            return hit;
        }

        /// <summary>
        /// True when the model collides and its whole bounding sphere meets <paramref name="sphere"/>.
        /// The model's CollisionData is left alone.
        /// </summary>
        public bool Intersect_BS_BS(BaseModel model, BoundingSphere sphere)
        {
            return model != null && Collides(model) && model.GetBoundingSphere().Intersects(sphere);
        }
        #endregion

        #region Helpers
        static bool Collides(BaseModel model)
        {
            return model.CollisionType != CollisionType.None && model.GetModel() != null;
        }

        static void ClearMeshCollide(BaseModel model)
        {
            CollisionData data = model.CollisionData;
            if (data.MeshCollide == null || data.MeshCollide.Length < model.Meshes.Length)
                model.CollisionData.MeshCollide = new bool[model.Meshes.Length];
            else
                Array.Clear(data.MeshCollide, 0, data.MeshCollide.Length);

            if (data.LastobjCollideMeshIndex == null || data.LastobjCollideMeshIndex.Length < model.Meshes.Length)
                model.CollisionData.LastobjCollideMeshIndex = new int[model.Meshes.Length];
            int[] indices = model.CollisionData.LastobjCollideMeshIndex;
            for (int i = 0; i < indices.Length; i++)
                indices[i] = -1;
        }

        static void Mark(BaseModel model, int index, int other_index)
        {
            if (index < model.CollisionData.MeshCollide.Length)
            {
                model.CollisionData.MeshCollide[index] = true;
                model.CollisionData.LastobjCollideMeshIndex[index] = other_index;
            }
        }

        static void SetResult(BaseModel model, BaseModel other, bool hit)
        {
            model.CollisionData.bCollisionDetected = hit;
            if (hit)
                model.CollisionData.LastobjCollide = other;
        }
        #endregion
    }
}
