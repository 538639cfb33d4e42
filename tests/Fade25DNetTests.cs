/*
 * Tests the static triangulation and cut-and-fill wrappers. Each test builds the native state,
 * feeds it points, segments, indices or files, runs the computation, and checks counts, areas and
 * volumes against values worked out by hand. A shared helper reads each triangle's corners back
 * through a getter delegate and checks that every corner lies on the known surface.
 */
using Fade25DNet;
using Xunit;
using static Fade25DNet.Fade25DNet;

// one class, so that the tests take the native state in turn
public class Fade25DNetTests
{
    delegate int Corner(int nTrng, int nVtx, ref double dX, ref double dY, ref double dZ);

    // x, y, z of each triangle's corners, each on z(x, y)
    static List<double[]> Triangles(int nCount, Corner corner, Func<double, double, double> z)
    {
        var t = new List<double[]>();
        for (int n = 0; n < nCount; n++)
        {
            var c = new double[9];
            for (int v = 0; v < 9; v += 3)
            {
                // v steps through the flat x, y, z offsets 0, 3 and 6, while v / 3 gives corner 0
                // to 2; the getter must return 0 for each corner.
                Assert.Equal(0, corner(n, v / 3, ref c[v], ref c[v + 1], ref c[v + 2]));
                Assert.Equal(z(c[v], c[v + 1]), c[v + 2], 9);
            }
            t.Add(c);
        }
        return t;
    }

    /// <summary>
    /// Signed shoelace area, positive for counter-clockwise corners: (0,0), (1,0), (0,1) gives (1·1
    /// − 0·0) / 2 = 0.5.
    /// </summary>
    static double Area(double[] c) => ((c[3] - c[0]) * (c[7] - c[1]) - (c[6] - c[0]) * (c[4] - c[1])) / 2;

    // a 10 by 10 border with a 2 by 2 hole, a breakline and points in and out, all on z = x + y
    static List<double[]> Square(bool bGenerateMesh)
    {
        TrCreate();
        TrSetGenerateMesh(bGenerateMesh);
        double[] b = { 0, 0, 10, 0, 10, 10, 0, 10 }, h = { 4, 4, 6, 4, 6, 6, 4, 6 };
        for (int i = 0; i < 8; i += 2)
        {
            // j wraps to 0, so the fourth segment joins (0,10) back to (0,0).
            int j = (i + 2) % 8;
            TrSetBorderSeg(b[i], b[i + 1], b[i] + b[i + 1], b[j], b[j + 1], b[j] + b[j + 1]);
            TrSetHoleSeg(h[i], h[i + 1], h[i] + h[i + 1], h[j], h[j + 1], h[j] + h[j + 1]);
        }
        // Called once, after all four hole segments have been set.
        TrAddHoleSeg();
        TrSetVincleSeg(1, 2, 3, 3, 8, 11);
        TrSetPoint(2, 7, 9);
        TrSetPoint(8, 3, 11);
        // (12,5) lies outside the border.
        TrSetPoint(12, 5, 17);
        Assert.Equal(Status.SUCCESS, TrTriangulate());
        var t = Triangles(TrGetTrianglesCount(), TrGetVtxTriangleAt, (x, y) => x + y);
        // 10·10 minus the 2·2 hole gives 96.
        Assert.Equal(96, t.Sum(Area), 9);
        // A corner sum within 3 of 15 puts the centroid within 1 of (5,5), which is inside the
        // hole.
        Assert.DoesNotContain(t, c => Math.Abs(c[0] + c[3] + c[6] - 15) < 3 && Math.Abs(c[1] + c[4] + c[7] - 15) < 3);
        TrDispose();
        return t;
    }

    [Fact]
    public void TriangulatesBorderHoleAndBreakline()
    {
        var t = Square(false);
        // Both breakline ends, (1,2) and (3,8), are corners of one triangle, so the breakline is
        // an edge.
        Assert.Contains(t, c => c.Chunk(3).Count(p => p[0] == 1 && p[1] == 2 || p[0] == 3 && p[1] == 8) == 2);
    }

    [Fact]
    public void MeshRefinesTheSameRegion()
    {
        // Each call to Square creates and disposes its own state.
        Assert.True(Square(true).Count > Square(false).Count);
        // with no border the mesh fills the convex hull
        TrCreate();
        TrSetGenerateMesh(true);
        TrSetPoint(0, 0, 0);
        TrSetPoint(10, 0, 10);
        TrSetPoint(5, 1, 5);
        TrTriangulate();
        // The hull triangle (0,0), (10,0), (5,1) has area 10·1 / 2 = 5.
        Assert.Equal(5, Triangles(TrGetTrianglesCount(), TrGetVtxTriangleAt, (x, y) => x).Sum(Area), 9);
    }

    [Fact]
    public void TriangulateErrors()
    {
        TrCreate();
        TrSetPoint(0, 0, 0);
        TrSetPoint(1, 0, 0);
        // Two points cannot form a triangle.
        Assert.Equal(Status.BAD_PARAM, TrTriangulate());
        double d = 0;
        Assert.Equal(1, TrGetVtxTriangleAt(0, 0, ref d, ref d, ref d));
    }

    [Fact]
    public void CutAndFillFromPoints()
    {
        CFCreate();
        double[] s = { 0, 0, 1, 0, 1, 1, 0, 1 };
        for (int i = 0; i < 8; i += 2)
        {
            CFSetPoint(s[i], s[i + 1], 0);
            // The project surface is z = x − 0.5, which runs from −0.5 to 0.5 across the unit
            // square.
            CFProjectSetPoint(s[i], s[i + 1], s[i] - 0.5);
        }
        foreach (int n in new[] { 0, 1, 2, 0, 2, 3 })
        {
            CFSetIndex(n);
            CFProjectSetIndex(n);
        }
        string csPath = Path.GetTempFileName();
        Assert.Equal(Status.SUCCESS, CFCalcVolume(csPath));
        Assert.Contains("Fill 0.125", File.ReadAllText(csPath));
        // The surfaces cross at x = 0.5, so cut and fill are each a wedge of 0.5·0.5 / 2 = 0.125.
        Assert.Equal(new[] { 0.125, 0.125, 1, 1, 1 }, new[] { CFGetCut(), CFGetFill(), CFGetArea2D(), CFGetBeforeArea2D(), CFGetAfterArea2D() }.Select(d => Math.Round(d, 9)));
        var t = Triangles(CFGetFillTrianglesCount(), CFGetVtxFillTriangleAt, (x, y) => x - 0.5);
        // Fill covers the half where x > 0.5, which has area 0.5; Abs ignores corner order.
        Assert.Equal(0.5, t.Sum(c => Math.Abs(Area(c))), 9);
    }

    [Fact]
    public void CutAndFillFromFiles()
    {
        string Write(string csText)
        {
            string csPath = Path.GetTempFileName();
            File.WriteAllText(csPath, csText);
            return csPath;
        }
        string vtx = Write("0 0 0\n1 0 0\n1 1 0\n0 1 0\n"), idx = Write("0 1 2 0 2 3");
        // The project is z = x − 1 shifted right by 0.5, so it overlaps on x ∈ [0.5, 1] (area 0.5)
        // and stays below the base there, giving cut ∫(1 − x) = 0.125 and no fill.
        Assert.Equal(Status.SUCCESS, CFCalcVolumeEX(vtx, idx, Write("0.5 0 -0.5\n1.5 0 0.5\n1.5 1 0.5\n0.5 1 -0.5"), idx));
        Assert.Equal(new[] { 0.125, 0, 0.5 }, new[] { CFGetCut(), CFGetFill(), CFGetArea2D() }.Select(d => Math.Round(d, 9)));
        // Index 4 is past the four vertices.
        Assert.Equal(Status.BAD_PARAM, CFCalcVolumeEX(vtx, Write("0 1 4"), vtx, idx));
        Assert.Equal(Status.FAIL, CFCalcVolumeEX(vtx, idx, vtx, idx + ".missing"));
    }
}
