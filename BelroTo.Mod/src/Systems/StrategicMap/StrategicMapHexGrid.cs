/*
 * Maps a square terrain onto a grid of pointy-top hexagons in offset coordinates, where odd rows
 * sit half a hex to the left. It also keeps an RGBA byte buffer in which each hex owns a small
 * block of texels. World positions go to hexes through normalised terrain UVs, fractional axial
 * coordinates and cube rounding, and the static cube helpers serve distance and stepping. Hex
 * indices are shifted by fixed mid offsets, so (0,0) lies near the terrain centre and indices can
 * be negative. Painting changes only the CPU buffer until WriteHexGrid uploads it to the shared
 * texture.
 */
using System;
using BelroTo.Sdk.Internals;
using World = BelroTo.Sdk.Internals.World;


namespace BelroTo.Mod.Systems.StrategicMap
{
    public class StrategicMapHexGrid
    {
        public float numHexesAcross = 128;
        /// <summary>
        /// Set by the constructor to numHexesAcross times 2/√3, so 128 across gives about 147.8 and
        /// GridHeight truncates it to 147.
        /// </summary>
        public float numHexesDown;
        public int GridWidth => (int)numHexesAcross;
        public int GridHeight => (int)numHexesDown;

        /// <summary>
        /// Added to hex indices before world or texel placement, so (0,0) is mid-grid: 64 across
        /// and 74 down for 128 hexes across.
        /// </summary>
        int hexMidOffsetX;
        int hexMidOffsetY;

        Vector2 terrainOffset;
        float terrainSize;

        /// <summary>
        /// Static, so every instance draws into one texture.
        /// </summary>
        public static Texture edgeMap = null;

        /// <summary>
        /// RGBA buffer that is 2 texels per hex across and twice that many rows, giving 256 by 512
        /// texels for 128 hexes.
        /// </summary>
        byte[] edgeData;

        public const byte UnselectedAlpha = 16;

        public StrategicMapHexGrid(Vector2 toffset, float tsize)
        {
            terrainOffset = toffset;
            terrainSize = tsize;

            var xDist = 1 / numHexesAcross;
            var yDist = xDist / (Mathf.Sqrt(3) / 2);
            numHexesDown = numHexesAcross * yDist / xDist;
            hexMidOffsetX = (int)Math.Round(numHexesAcross * 0.5f);
            // Rounding a quarter of the height and then doubling keeps the offset even
            // (round(36.95) × 2 = 74), so adding it never flips a row's parity, which the odd-row
            // shifts rely on.
            hexMidOffsetY = (int)Mathf.Round(numHexesDown * 0.25f) * 2;

            int xRes = ((int)numHexesAcross * 2);
            int yRes = xRes * 2;
            edgeData = new byte[xRes * yRes * 4];
            for (int y = 0; y < yRes; ++y)
            {
                var yOffset = y * xRes;
                for (int x = 0; x < xRes; ++x)
                {
                    edgeData[(yOffset + x) * 4] = 255;
                    edgeData[(yOffset + x) * 4 + 1] = 255;
                    edgeData[(yOffset + x) * 4 + 2] = 255;
                    edgeData[(yOffset + x) * 4 + 3] = UnselectedAlpha;
                }
            }

            // The texture is created once; after that, each new instance writes its freshly
            // cleared buffer over it, wiping earlier painting.
            if (edgeMap == null)
            {
                edgeMap = Texture.CreateFromData(edgeData, xRes, yRes, true);
                edgeMap.Preload();
            }
            else
            {
                WriteHexGrid();
            }

        }

        /// <summary>
        /// Normalises X/Y into the terrain's 0..1 square, flips Y, removes the half-cell border and
        /// computes fractional axial q,r for hexes of size yDist/2. ToOffsetCoords then rounds the
        /// result to the nearest hex. The output is relative to the mid offsets, and Z is ignored.
        /// </summary>
        public void WorldPosToHexCoords(Vector3 pos, out int x, out int y)
        {
            var xDist = 1 / numHexesAcross;
            var yDist = xDist / (Mathf.Sqrt(3) / 2);
            var uhalfdiff = yDist / 2;

            var uvpos = (new Vector2(pos.X,pos.Y) - terrainOffset) / terrainSize;
            uvpos.Y = 1 - uvpos.Y;

            uvpos.X -= xDist;
            uvpos.Y -= yDist * 0.5f;

            var q = (((uvpos.X * Mathf.Sqrt(3) / 3) - (uvpos.Y / 3)) / uhalfdiff);
            var r = uvpos.Y * 2 / 3 / uhalfdiff;

            var hexCoords = ToOffsetCoords(new Vector3(q, -q - r,r));

            x = hexCoords.X - hexMidOffsetX;
            y = hexCoords.Y - hexMidOffsetY;
        }

        /// <summary>
        /// Inverse of WorldPosToHexCoords in world units: odd rows are shifted half a hex left,
        /// then the same border and Y flip are applied. With getGround, Z comes from a terrain
        /// probe started at height 100; otherwise Z is 0.
        /// </summary>
        public Vector3 HexCoordsToWorldPos(int hexX, int hexY, bool getGround = true)
        {
            float xDist = terrainSize / numHexesAcross;
            float yDist = xDist / (Mathf.Sqrt(3) * 0.5f);
            float uhalfdiff = yDist * 0.5f;
            
            hexX +=  hexMidOffsetX;
            hexY +=  hexMidOffsetY;

            float xPos = (uhalfdiff * Mathf.Sqrt(3) * (hexX - 0.5f * (hexY & 1)));
            float yPos = (uhalfdiff * 1.5f * hexY);
            
            xPos += xDist;
            yPos += yDist * 0.5f;
            xPos += terrainOffset.X;
            yPos = terrainSize - yPos + terrainOffset.Y;

            var zPos = getGround ? TerrainHelper.GetGroundHeight(World.Scene, new Vector3(xPos, yPos, 100)) : 0;

            return new Vector3(xPos, yPos, zPos);

        }

        /// <summary>
        /// Two texels per hex in each direction, with even rows pushed one texel right so alternate
        /// rows interleave; hex (0,0) on a 128 grid starts at texel (129, 148).
        /// </summary>
        public void HexCoordsToEdgeOffset(int xHex, int yHex, out int edgeZeroX, out int edgeZeroY)
        {
            edgeZeroX = (xHex + hexMidOffsetX) * 2 + (1 - (yHex & 1));
            edgeZeroY = (yHex + hexMidOffsetY) * 2;
        }

        /// <summary>
        /// Converts both positions to cube form and halves the sum of the three axis differences,
        /// where the middle term is the y axis because y = -x - z. For example, (0,0) to (2,1)
        /// gives (1 + 2 + 1) / 2 = 2. Y + (Y &amp; 1) is always even, so the halving is exact for
        /// negative rows too.
        /// </summary>
        public int ComputeDistance(int fromLocationX, int fromLocationY, int toLocationX, int toLocationY)
        {
            float x1 = fromLocationX - (fromLocationY + (fromLocationY & 1)) / 2;
            float z1 = fromLocationY;
            float x2 = toLocationX - (toLocationY + (toLocationY & 1)) / 2;
            float z2 = toLocationY;
            return (int)Math.Round((Math.Abs(x1 - x2) + Math.Abs(x1 + z1 - x2 - z2) + Math.Abs(z1 - z2)) * .5f);
        }

        /// <summary>
        /// The axis with the largest rounding error is rebuilt from the other two, so the rounded
        /// coordinates still sum to zero.
        /// </summary>
        public static Vector3Int HexCubeRound(Vector3 cube)
        {
            var rx = Mathf.Round(cube.X);
            var ry = Mathf.Round(cube.Y);
            var rz = Mathf.Round(cube.Z);

            var x_diff = Math.Abs(rx - cube.X);
            var y_diff = Math.Abs(ry - cube.Y);
            var z_diff = Math.Abs(rz - cube.Z);

            if (x_diff > y_diff && x_diff > z_diff) { rx = -ry - rz; }
            else if (y_diff > z_diff) { ry = -rx - rz; }
            else { rz = -rx - ry; }

            return new Vector3Int((int)rx, (int)ry, (int)rz);
        }

        public static Vector3 ToCubeCoords(int X, int Y)
        {
            var x = X - (Y + (Y & 1)) / 2;
            var z = Y;
            var y = -x - z;
            return new Vector3(x, y, z);
        }

        public static Vector2Int ToOffsetCoords(Vector3 cubeCoord)
        {
            var cubeRounded = HexCubeRound(cubeCoord);
            var x = cubeRounded.X + (cubeRounded.Z + (cubeRounded.Z & 1)) / 2;
            var y = cubeRounded.Z;

            return new Vector2Int(x, y);
                
        }

        /// <summary>
        /// Direction must be 0 to 5, or the array index throws. Each triple sums to zero, which
        /// keeps the cube invariant. Item3 moves the row and Item1 moves the cube x before the
        /// position is converted back to offset form.
        /// </summary>
        public static void AddHexOffset(ref int locationX, ref int locationY, int direction, int dist = 1)
        {
            var hex_directions = new Tuple<int, int, int>[]
            {
                    new Tuple<int,int,int>(1, -1, 0),
                    new Tuple<int,int,int>(1, 0, -1),
                    new Tuple<int,int,int>(0, 1, -1),
                    new Tuple<int,int,int>(-1, 1, 0),
                    new Tuple<int,int,int>(-1, 0, 1),
                    new Tuple<int,int,int>(0, -1, 1)
            };

            var x = locationX - (locationY + (locationY & 1)) / 2;
            var y = locationY;
            var z = -x - y;

            x += hex_directions[direction].Item1 * dist;
            z += hex_directions[direction].Item2 * dist;
            y += hex_directions[direction].Item3 * dist;

            locationX = x + (y + (y & 1)) / 2;
            locationY = y;
        }

        /// <summary>
        /// Paints the centre hex plus the hexes lying straight out along each of the six
        /// directions, so radius 2 touches 13 hexes, not a filled disc.
        /// </summary>
        public void PaintCircle(int xHex, int yHex, byte r, byte g, byte b, byte a, int radius)
        {
            PaintHex(xHex, yHex, r, g, b, a);
            for (var dist = 1; dist <= radius; dist++)
                for (var dir = 0; dir < 6; dir++)
                {
                    var xPos = xHex;
                    var yPos = yHex;
                    AddHexOffset(ref xPos, ref yPos, dir, dist);
                    PaintHex(xPos, yPos, r, g, b, a);
                }
        }

        public void PaintHex(int xHex, int yHex, byte r,byte g, byte b, byte a)
        {
            int edgeZeroX, edgeZeroY;
            HexCoordsToEdgeOffset(xHex, yHex, out edgeZeroX, out edgeZeroY);

            int xRes = ((int)numHexesAcross * 2);
            int yRes = xRes * 2;

            // A block whose start lies outside the texture is skipped; the texels to its right are
            // bounds-checked separately below.
            if (edgeZeroY >= 0 && edgeZeroY + 2 < yRes && edgeZeroX >= 0 && edgeZeroX < xRes)
            {
                // Writes a 2-3-2 texel shape over three rows; with rows only two texels apart, it
                // can overwrite edge texels of neighbouring rows' hexes, and the later paint wins.
                for (int y = edgeZeroY; y <= edgeZeroY + 2; ++y)
                {
                    var yOffset = y * xRes;
                    edgeData[(yOffset + edgeZeroX) * 4] = r;
                    edgeData[(yOffset + edgeZeroX) * 4 + 1] = g;
                    edgeData[(yOffset + edgeZeroX) * 4 + 2] = b;
                    edgeData[(yOffset + edgeZeroX) * 4 + 3] = a;

                    if (edgeZeroX + 1 < xRes)
                    {
                        edgeData[(yOffset + edgeZeroX + 1) * 4] = r;
                        edgeData[(yOffset + edgeZeroX + 1) * 4 + 1] = g;
                        edgeData[(yOffset + edgeZeroX + 1) * 4 + 2] = b;
                        edgeData[(yOffset + edgeZeroX + 1) * 4 + 3] = a;

                        if (y == edgeZeroY + 1 && edgeZeroX + 2 < xRes)
                        {
                            edgeData[(yOffset + edgeZeroX + 2) * 4] = r;
                            edgeData[(yOffset + edgeZeroX + 2) * 4 + 1] = g;
                            edgeData[(yOffset + edgeZeroX + 2) * 4 + 2] = b;
                            edgeData[(yOffset + edgeZeroX + 2) * 4 + 3] = a;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Painting stays invisible until this upload runs.
        /// </summary>
        public void WriteHexGrid()
        {
            edgeMap.WriteWholeTexture(edgeData);
        }
    }
}
