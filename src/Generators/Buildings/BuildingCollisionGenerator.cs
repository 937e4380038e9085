/*
 * Turns the buildings already drawn into a command buffer into collision data. After one frame it
 * executes the buffer into a render texture and copies that texture to the CPU. It then fills the
 * world's collision grid from the pixels on a worker thread. Reading the texture back stays on the
 * main thread, which RunOnMainThread requests; only the grid fill goes through Task.Run. The
 * buildings generator's command buffer is disposed and set to null at the end, so a later run
 * needs a new buffer to be assigned there first.
 */
using System.Threading;
using System.Threading.Tasks;
using JetBrains.Annotations;
using MapOperator.Runtime.Collision;
using MapOperator.Runtime.Configs;
using MapOperator.Runtime.Configs.Building;
using MapOperator.Runtime.Generators.Interfaces;
using MapOperator.Runtime.Utils.Attributes;
using MapOperator.Runtime.Utils.Mesh;
using UnityEngine;
using UnityEngine.Experimental.Rendering;

namespace MapOperator.Runtime.Generators.Buildings
{
    [UsedImplicitly]
    public class BuildingCollisionGenerator : CollidingMapObjectsGenerator
    {
        private readonly BuildingsGenerator _buildingsGenerator;
        private readonly WorldObjects _worldObjects;
        private readonly BuildingsConfig _buildingsConfig;

        protected override bool RunOnMainThread => true;

        public BuildingCollisionGenerator(BuildingsGenerator buildingsGenerator,
            OrthographicalTextureDrawer orthographicalTextureDrawer, WorldObjects worldObjects, BuildingsConfig buildingsConfig) : base(buildingsConfig)
        {
            _buildingsGenerator = buildingsGenerator;
            _worldObjects = worldObjects;
            _buildingsConfig = buildingsConfig;
        }

        protected override async Task GenerateAsync(CancellationToken token)
        {
            // The buildings generator queues its last meshes for the next Update: wait one frame.
            await Task.Yield();
            // ExecuteCommandBuffer yields the render texture the draws landed in; its width,
            // height and graphics format are reused so the CPU texture matches it pixel for pixel.
            RenderTexture buildingsTexture = _buildingsGenerator.BuildingCommandBuffer.ExecuteCommandBuffer();

            var texture = new Texture2D(buildingsTexture.width, buildingsTexture.height,
                buildingsTexture.graphicsFormat, TextureCreationFlags.None);
            // ReadPixels copies from whichever render texture is active, so the buildings texture
            // is made active before the read.
            RenderTexture.active = buildingsTexture;
            texture.ReadPixels(new Rect(0, 0, buildingsTexture.width, buildingsTexture.height), 0, 0);
            texture.Apply();

            // Clearing the active target afterwards keeps later rendering from going into the
            // buildings texture.
            RenderTexture.active = null;

            var pixelArray = texture.GetPixels32();
            // Only the grid fill runs off the main thread. The pixel array is a copy, so the
            // texture can be destroyed afterwards, also when the fill throws or is cancelled.
            try
            {
                await Task.Run(() => _worldObjects.CollisionGrid.FillCollisionGrid(pixelArray), token);
            }
            finally
            {
                Object.Destroy(texture);
            }

            // The buffer is released only after the grid fill has finished; if the fill throws or
            // is cancelled, this line is not reached and the buffer stays assigned.
            _buildingsGenerator.BuildingCommandBuffer.Dispose();
            _buildingsGenerator.BuildingCommandBuffer = null;
        }

        /// <summary>
        /// Returns no config of its own; the buildings config reaches the base class through the
        /// constructor.
        /// </summary>
        protected override MapObjectsGeneratorConfig GetConfig()
        {
            return null;
        }

        /// <summary>
        /// Converts each building's mesh draft into a Mesh and records a draw of it, with no
        /// material, into the buildings generator's command buffer at the building's position. The
        /// work is spread over frames: it yields whenever the index is a multiple of
        /// iterationPerFrame, and that batch size adapts to the frame rate.
        /// </summary>
        private async Task AddBuildingMeshesAsync(CancellationToken token)
        {
            int iterationPerFrame = 5;
            int iterationDelta = 5;
            for (int i = 0; i < _buildingsGenerator.Buildings.Count; i++)
            {
                var building = _buildingsGenerator.Buildings[i];
                token.ThrowIfCancellationRequested();
                if (i % iterationPerFrame == 0)
                {
                    await Task.Yield();

                    // Above 5 frames per second the batch grows by 5; at 5 or below it shrinks by
                    // 5, but never below 5. Example: at 60 fps the size goes 5, 10, 15 on
                    // successive yields, and the next yield comes at the next index divisible by
                    // the new size.
                    if ((int)(1f / Time.unscaledDeltaTime) > 5)
                    {
                        iterationPerFrame += iterationDelta;
                    }
                    else if (iterationPerFrame > iterationDelta)
                    {
                        iterationPerFrame -= iterationDelta;
                    }
                }

                // The buffer is read from the buildings generator on every iteration, so each draw
                // goes to whatever buffer it holds at that moment.
                var commandBuffer = _buildingsGenerator.BuildingCommandBuffer;
                var drawnMesh = await building.GetMeshDraft(token);
                var mesh = drawnMesh.ToMesh();
                commandBuffer.DrawMesh(mesh, building.Data.UnitySpacePosition.GameObjectPosition,
                    Quaternion.identity,
                    Vector3.one, null);
            }
        }
    }
}
