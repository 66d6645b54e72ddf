/*
 * Builds the bottle's meshes and its label texture in code instead of loading assets. Body, Cap
 * and Label each describe a 2D profile, where x is the distance from the Y axis and y is the
 * height, and pass it to Lathe. Lathe spins the profile around Y into a mesh. LabelTexture paints
 * a gold strip with red edge bands and stamps the lettering twice through DrawGlyph and the Glyphs
 * table. Every mesh and the texture are flagged DontUnloadUnusedAsset so that Unity's unused-asset
 * sweep keeps them.
 */
using UnityEngine;

namespace LethalPoppers;

internal static class BottleModel
{
    /// <summary>
    /// Each profile point becomes Segments + 1 vertices, because the seam vertex is duplicated so
    /// that u can run from 0 to 1.
    /// </summary>
    private const int Segments = 20;
    /// <summary>
    /// Adjacent bands whose normals differ by at most this many degrees share an averaged normal at
    /// their common ring; sharper turns stay as hard edges.
    /// </summary>
    private const float SmoothAngle = 46f;

    private const float Bottom = -0.07f;
    private const float Top = 0.07f;
    private const float BodyRadius = 0.0325f;
    private const float ShoulderStart = 0.022f;
    private const float NeckRadius = 0.012f;
    private const float NeckBase = 0.042f;
    private const float NeckTop = 0.052f;
    private const float CapRadius = 0.0155f;
    private const float CapBottom = 0.044f;
    /// <summary>
    /// The label ring sits 0.0006 outside the body wall, so it does not lie on the same surface.
    /// </summary>
    private const float LabelRadius = BodyRadius + 0.0006f;
    private const float LabelBottom = -0.050f;
    private const float LabelTop = 0.012f;

    internal static Mesh Body()
    {
        // The base closes at the axis, then a 0.004 bevel leads into the straight wall, which runs
        // up to ShoulderStart.
        var profile = new System.Collections.Generic.List<Vector2>
        {
            new Vector2(0f, Bottom),
            new Vector2(BodyRadius - 0.004f, Bottom),
            new Vector2(BodyRadius, Bottom + 0.004f),
            new Vector2(BodyRadius, ShoulderStart),
        };
        // For i = 1..5, t steps by π/10 up to π/2. The radius eases from BodyRadius to NeckRadius
        // by cos t and the height rises by 0.020·sin t. At i = 5 this gives (NeckRadius, 0.042),
        // which equals NeckBase.
        for (var i = 1; i <= 5; i++)
        {
            var t = i * Mathf.PI * 0.5f / 5f;
            profile.Add(new Vector2(NeckRadius + (BodyRadius - NeckRadius) * Mathf.Cos(t),
                ShoulderStart + 0.020f * Mathf.Sin(t)));
        }

        // The neck top at 0.052 lies between CapBottom and Top, so the cap covers it.
        profile.Add(new Vector2(NeckRadius, NeckTop));
        profile.Add(new Vector2(0f, NeckTop));
        return Lathe("PoppersBody", profile.ToArray(), false);
    }

    internal static Mesh Cap()
    {
        // The cap starts at NeckRadius rather than at the axis, so its underside is a ring around
        // the neck. Its top edge is bevelled by 0.002 between y 0.068 and Top.
        Vector2[] profile =
        {
            new Vector2(NeckRadius, CapBottom),
            new Vector2(CapRadius, CapBottom),
            new Vector2(CapRadius, 0.068f),
            new Vector2(CapRadius - 0.002f, Top),
            new Vector2(0f, Top),
        };
        return Lathe("PoppersCap", profile, false);
    }

    internal static Mesh Label()
    {
        // A single band gives an open tube. With unitV set, v runs from 0 at the bottom to 1 at
        // the top, so the whole texture height maps onto the label.
        Vector2[] profile =
        {
            new Vector2(LabelRadius, LabelBottom),
            new Vector2(LabelRadius, LabelTop),
        };
        return Lathe("PoppersLabel", profile, true);
    }

    internal static Texture2D LabelTexture()
    {
        const int width = 96;
        const int height = 24;
        const int lip = 3;
        const string text = "POPPERS";
        const int advance = 6;
        // Each half of the texture holds one copy of the text, so the word appears twice around
        // the bottle when u wraps once per turn.
        const int half = width / 2;
        // Glyph rows are drawn downward from y = 19, and each row is 2 pixels tall. Seven rows
        // therefore cover y 19 down to 6, which stays inside the gold between the red bands (y 3
        // to 20).
        const int top = 19;

        Color32 gold = new Color32(255, 212, 0, 255);
        Color32 red = new Color32(200, 24, 24, 255);
        Color32 ink = new Color32(0x14, 0x10, 0x0c, 255);
        var pixels = new Color32[width * height];
        for (var y = 0; y < height; y++)
        {
            var band = y < lip || y >= height - lip;
            for (var x = 0; x < width; x++)
            {
                pixels[y * width + x] = band ? red : gold;
            }
        }

        // 7 letters × 6 pixels − 1 trailing gap = 41. startX is then (48 − 41) / 2 = 3 for the
        // first copy and 51 for the second.
        var barWidth = text.Length * advance - 1;
        for (var row = 0; row < 2; row++)
        {
            var startX = row * half + (half - barWidth) / 2;
            for (var i = 0; i < text.Length; i++)
            {
                DrawGlyph(pixels, width, Glyphs[text[i]], startX + i * advance, top, ink);
            }
        }

        // Point filtering keeps the pixel letters hard-edged. U repeats across the seam, while V
        // clamps.
        var texture = new Texture2D(width, height, TextureFormat.RGBA32, false)
        {
            name = "PoppersLabel",
            filterMode = FilterMode.Point,
            wrapModeU = TextureWrapMode.Repeat,
            wrapModeV = TextureWrapMode.Clamp,
            hideFlags = HideFlags.DontUnloadUnusedAsset,
        };
        texture.SetPixels32(pixels);
        // Mipmaps are not rebuilt, and the CPU copy is released, so the pixels cannot be read or
        // changed after this call.
        texture.Apply(false, true);
        return texture;
    }

    /// <summary>
    /// Each '#' becomes one column 2 pixels tall, stepping down from top because the rows of a
    /// Texture2D count up from the bottom. There is no bounds check, so the caller must keep the
    /// glyph inside the texture.
    /// </summary>
    private static void DrawGlyph(Color32[] pixels, int width, string[] rows, int left, int top, Color32 ink)
    {
        for (var row = 0; row < rows.Length; row++)
        {
            for (var column = 0; column < rows[row].Length; column++)
            {
                if (rows[row][column] != '#')
                {
                    continue;
                }

                for (var sy = 0; sy < 2; sy++)
                {
                    pixels[(top - row * 2 - sy) * width + left + column] = ink;
                }
            }
        }
    }

    /// <summary>
    /// Each pair of consecutive profile points is a band with its own two vertex rings, so normals
    /// can break between bands. The edge (dx, dy) is rotated to (dy, −dx): a wall edge going
    /// straight up gives (1, 0), pointing outward, and the base edge going outward gives (0, −1).
    /// distance holds the running arc length, which is used for v. total is clamped so that a
    /// zero-length profile does not divide by zero.
    /// </summary>
    private static Mesh Lathe(string name, Vector2[] profile, bool unitV)
    {
        var bands = profile.Length - 1;
        var bandNormals = new Vector2[bands];
        var distance = new float[profile.Length];
        for (var band = 0; band < bands; band++)
        {
            var edge = profile[band + 1] - profile[band];
            bandNormals[band] = new Vector2(edge.y, -edge.x).normalized;
            distance[band + 1] = distance[band] + edge.magnitude;
        }

        var total = Mathf.Max(distance[bands], 1e-6f);
        var vertices = new System.Collections.Generic.List<Vector3>();
        var normals = new System.Collections.Generic.List<Vector3>();
        var uvs = new System.Collections.Generic.List<Vector2>();
        var triangles = new System.Collections.Generic.List<int>();

        for (var band = 0; band < bands; band++)
        {
            var first = vertices.Count;
            for (var end = 0; end < 2; end++)
            {
                var point = profile[band + end];
                // The start ring blends with the previous band and the end ring with the next one.
                var normal = SharedNormal(bandNormals, band, end == 0 ? band - 1 : band + 1);
                var v = unitV ? end : distance[band + end] / total;
                for (var segment = 0; segment <= Segments; segment++)
                {
                    var angle = segment * Mathf.PI * 2f / Segments;
                    var cos = Mathf.Cos(angle);
                    var sin = Mathf.Sin(angle);
                    // The profile's x is a radius, so it is rotated into the XZ plane; height is
                    // unchanged. The normal is rotated the same way.
                    vertices.Add(new Vector3(point.x * cos, point.y, point.x * sin));
                    normals.Add(new Vector3(normal.x * cos, normal.y, normal.x * sin));
                    uvs.Add(new Vector2((float)segment / Segments, v));
                }
            }

            // Each quad joins two neighbouring segments of the lower ring (a, b) and the upper
            // ring (c, d) as two triangles.
            for (var segment = 0; segment < Segments; segment++)
            {
                var a = first + segment;
                var b = first + segment + 1;
                var c = first + (Segments + 1) + segment;
                var d = c + 1;
                triangles.Add(a);
                triangles.Add(c);
                triangles.Add(d);
                triangles.Add(a);
                triangles.Add(d);
                triangles.Add(b);
            }
        }

        var mesh = new Mesh
        {
            name = name,
            hideFlags = HideFlags.DontUnloadUnusedAsset,
        };
        mesh.SetVertices(vertices);
        mesh.SetNormals(normals);
        mesh.SetUVs(0, uvs);
        mesh.SetTriangles(triangles, 0);
        mesh.RecalculateBounds();
        // Tangents are computed from the normals and UVs, so those must be set first.
        mesh.RecalculateTangents();
        return mesh;
    }

    /// <summary>
    /// Example: the base normal (0, −1) and the bevel normal (0.707, −0.707) are 45° apart, and so
    /// are the bevel and the wall (1, 0). Both pairs fall under 46°, so the bevel blends into both.
    /// Out-of-range neighbours at the profile ends keep the band's own normal.
    /// </summary>
    private static Vector2 SharedNormal(Vector2[] bandNormals, int band, int neighbour)
    {
        var normal = bandNormals[band];
        if (neighbour < 0 || neighbour >= bandNormals.Length)
        {
            return normal;
        }

        var other = bandNormals[neighbour];
        return Vector2.Angle(normal, other) <= SmoothAngle ? (normal + other).normalized : normal;
    }

    /// <summary>
    /// Each pattern is 5 columns by 7 rows, and '#' is inked. Any character in the text that is
    /// missing here makes the lookup throw.
    /// </summary>
    private static readonly System.Collections.Generic.Dictionary<char, string[]> Glyphs = new()
    {
        ['P'] = new[] { "####.", "#...#", "#...#", "####.", "#....", "#....", "#...." },
        ['O'] = new[] { ".###.", "#...#", "#...#", "#...#", "#...#", "#...#", ".###." },
        ['E'] = new[] { "#####", "#....", "#....", "####.", "#....", "#....", "#####" },
        ['R'] = new[] { "####.", "#...#", "#...#", "####.", "#.#..", "#..#.", "#...#" },
        ['S'] = new[] { ".####", "#....", "#....", ".###.", "....#", "....#", "####." },
    };
}
