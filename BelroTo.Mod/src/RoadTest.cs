/*
 * Builds a test road from the default biarc chain: it samples the chain's arcs into transforms 0.8
 * apart, places a road blueprint on every second transform and writes terrain heights along the
 * route. CalculatePath makes the transforms and turns each one to face from its predecessor
 * towards its successor. Visualise uses them first for the road pieces, then for the heights, all
 * of which go to the tile under the first transform. The constructor runs the whole process.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Mod;
using BelroTo.Sdk.Internals;

using BelroTo.Mod.Battlegrounds.Gamemodes.Epic;



namespace BelroTo.Mod
{
    public class RoadTest
    {

        public RoadTest()
        {
            _roadPoints = new List<Vector2>();

            _roadPoints.Add(new Vector2(100f, 180f)); ;
            _roadPoints.Add(new Vector2(120f, 280f));
            _roadPoints.Add(new Vector2(140f, 330f));
            _roadPoints.Add(new Vector2(260f, 310f));
            Visualise();
        }



        
        private List<Vector2> _roadPoints;

        private void Visualise()
        {
            foreach (var roadPoint in _roadPoints)
            {
                var position = new Vector3(roadPoint.XY, TerrainHelper.GetGroundHeight(World.Scene, roadPoint.XYY));
            }

            var roadCreator = new BiArcChain();

            var pos = roadCreator.redraw_biarc_chain();

            var positions = CalculatePath(pos);

            // Stepping by two sets road pieces about 1.6 apart.
            for (var index = 0; index < positions.Count; index += 2)
            {
                var transform = positions[index];
                var roadItem = SuperKludge.CreateVisualEntityFromBlueprint(
                    Assets.Get<Blueprint>("/mod/roads/testroad/road01"), transform);

                if (index != 0) // skip the first road mesh cause it starts before the terrain hole
                {
                    Assets.GetCopy<Model>(roadItem.GetModelInstanceModel(0));
                    var cutMesh = positions.Skip(index - 1).Take(3).Reverse().ToList();
                    // Each piece after the first gets a road decal that is lowered 0.5, turned 90°
                    // and stretched 1.2 along one axis, and loses its first model instance.
                    var decalTransform = new Transform(new Vector3(0, 0, -0.5f));
                    decalTransform = decalTransform.RotateRight(Mathf.Radians(90f));
                    var decalTransScaled = decalTransform.Scale(new Vector3(1.0f, 1.2f, 1.0f));

                    var decal = Assets.Get<Decal>("/mod/roads/dec_road_opacity1");
                    roadItem.AddDecalInstance(decal, decalTransScaled);

                    roadItem.RemoveModelInstance(0);
                }
            }


            TerrainTile tile =
                World.Scene.Terrain.GetTile(positions.First().Translation
                    .GetTerrainTile());
            int hp = tile.Resolution;
            // Heights are set per pixel; pixelSizeCompensated is the tile's world size per pixel
            // and sizes the refresh box below.
            var pixelSizeCompensated = World.Scene.Terrain.TileSize / hp;

            //===========
            //Calculate new Terrain
            //===========

            Dictionary<Vector2Int, float> paintedPixels = new Dictionary<Vector2Int, float>();

            for (int posIndex = 0; posIndex < positions.Count; posIndex++)
            {
                // The last transform is skipped because CalculatePath never orients it, so its
                // Forward and Right are unturned.
                if (posIndex == 0 || posIndex == positions.Count - 1) continue;

                Transform position = positions[posIndex];

                float height = position.Translation.Z;
                // Sweeps a 31 × 31 grid around each transform, with forward offsets from −1 to +1
                // and sideways offsets from −1.8 to +1.8 (15/10 × 1.2).
                for (int dInd = -15; dInd <= 15; dInd++)
                {
                    for (int xInd = -15; xInd <= 15; xInd++)
                    {
                        var heightPosMaybe =
                            position.Translation + position.Forward * (xInd / 15f) +
                            position.Right * 1.2f *
                            (dInd / 10f); // full expanded location with composition of forward and right offsets

                        height = heightPosMaybe.Z;
                        var terrainPixel = TerrainHelper.PosToTerrainPixel(heightPosMaybe);

                        // Each pixel keeps the lowest height any sample gives it, so overlapping
                        // samples cannot raise it; a stored 12.0 takes 11.5 but not 12.5.
                        if (!paintedPixels.ContainsKey(terrainPixel.Pixel) ||
                            paintedPixels[terrainPixel.Pixel] >= height)
                        {
                            paintedPixels[terrainPixel.Pixel] = height;
                            tile.SetHeight(terrainPixel.Pixel, height);
                        }
                    }
                }

                // Refreshes normals and patch edges in a box 10 × pixelSizeCompensated pixels
                // either side of this transform's pixel.
                tile.EndUpdate(
                    TerrainTileUpdateFlags.Normals |
                    TerrainTileUpdateFlags.PatchEdges,
                    TerrainHelper.PosToTerrainPixel(position.Translation).Pixel.XY -
                    (int) (10 * pixelSizeCompensated),
                    TerrainHelper.PosToTerrainPixel(position.Translation).Pixel.XY +
                    (int) (10 * pixelSizeCompensated)
                );
                DebugMessage.Add("painted " + position.Translation);
            }
        }

        /// <summary>
        /// Uses the same carry-over spacing as BiArcChain.SplitPath with a fixed 0.8, but builds
        /// plain ground-height transforms and orients them afterwards.
        /// </summary>
        private static List<Transform> CalculatePath(List<BiArcChain.ArcPath> path)
        {
            var remainderToSplit = 0f;
            var splitLength = 0.8f;
            var rnd = new Random(123);

            var newPath = new List<Transform>();
            var realCount = 0;
            foreach (var item in path)
            {
                DebugMessage.Add(
                    $"==={path.IndexOf(item)}==={item.sign_t.ToString()}, {item.sign_n.ToString()}, {new Vector2((float) item.a1, (float) item.a2)}, {item.t1}");

                var itemLength = (float) item.length();
                var percentualIncrease = 1f / itemLength;

                DebugMessage.Add($"{path.IndexOf(item)}: {itemLength}, {percentualIncrease}, {realCount}");


                float i = remainderToSplit;

                while (i < itemLength)
                {
                    var j = 0;
                    DebugMessage.Add($"hack {j++}");
                    float percentage = i * percentualIncrease;
                    DebugMessage.Add($"hack {j++}");
                    DebugMessage.Add(
                        "--- NEW tile " + ++realCount + ", m " + i + ", dist " + itemLength + ", perc " +
                        percentage +
                        ", " + realCount);

                    DebugMessage.Add($"hack {j++}");

                    if (percentage > 1 || percentage < 0)
                    {
                        throw new Exception("wat");
                    }

                    DebugMessage.Add($"hack {j++}");
                    var p = new Vector3(item.fromPercentage(percentage).XY, 0f);
                    p.Z = TerrainHelper.GetGroundHeight(World.Scene, p);

                    var t = new Transform(p);

                    newPath.Add(t);
                    // Updated at every sample, so after the loop it holds the offset owed on the
                    // next arc, measured from the last sample.
                    remainderToSplit = splitLength - (itemLength - i);

                    DebugMessage.Add("c " + newPath.Count);

                    // Each new point orients the previous one: it looks from the point before that
                    // towards the new point while keeping the previous position, so it faces
                    // across its two neighbours. The newest point stays unrotated until another
                    // arrives.
                    if (newPath.Count >= 2) // the current and previous point should exist
                    {
                        DebugMessage.Add("c " + newPath.Count);

                        Transform lookAtLastButOne;
                        // With only two points, the new transform itself serves as the look
                        // origin.
                        if (newPath.Count == 2)
                        {
                            lookAtLastButOne = t;
                        }
                        else
                        {
                            lookAtLastButOne = newPath[newPath.Count - 3];
                        }

                        var lookTowards1 =
                            lookAtLastButOne.LookAt(p)
                                .ReplaceTranslation(newPath[newPath.Count - 2].Translation);


                        // The debug arrow rises 0.3 per point, so consecutive arrows stack.
                        Helper.ShowArrowAtPoint(t.GetHashCode().ToString() + "asdf",
                            lookTowards1.Translation + new Vector3(0, 0, ((float) realCount / 10) * 3), 0);

                        newPath[newPath.Count - 2] = lookTowards1;
                        DebugMessage.Add("end tile " + realCount + ", m " + i + ", dist " + itemLength + ", perc " +
                                         percentage +
                                         ", " + newPath.Count);
                    }
                    i += splitLength;
                }

                // A negative carry-over would mean the last sample went past the arc's end.
                if(remainderToSplit<0)
                    throw new Exception("carryover "+ remainderToSplit + ", "+ splitLength + ", " + itemLength + ", ");
                DebugMessage.Add("newcount "+ newPath.Count + ", carryover: "+ remainderToSplit);
            }

            return newPath;
        }

        public string ContextualString()
        {
            return "construction";
        }
    }
}
