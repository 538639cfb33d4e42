// Stands in for the native library fade25D.dll, on CGAL.
#include <CGAL/Exact_predicates_inexact_constructions_kernel.h>
#include <CGAL/Constrained_Delaunay_triangulation_2.h>
#include <CGAL/Triangulation_vertex_base_with_info_2.h>
#include <CGAL/Delaunay_mesher_2.h>
#include <CGAL/Delaunay_mesh_face_base_2.h>
#include <CGAL/Delaunay_mesh_vertex_base_2.h>
#include <CGAL/Delaunay_mesh_size_criteria_2.h>
#include <fstream>

namespace
{
typedef CGAL::Exact_predicates_inexact_constructions_kernel K;
struct Z { double z = NAN; };
typedef CGAL::Triangulation_vertex_base_with_info_2<Z, K, CGAL::Delaunay_mesh_vertex_base_2<K>> Vb;
typedef CGAL::Constrained_Delaunay_triangulation_2<K, CGAL::Triangulation_data_structure_2<Vb, CGAL::Delaunay_mesh_face_base_2<K>>> CDT;

// d is the project's height over the terrain in cut and fill
struct V { double x, y, z, d; };
typedef std::array<V, 3> T;
typedef std::vector<std::array<V, 2>> Segs;

std::vector<V> trPoints, vtxBefore, vtxAfter, trTriangles, cutTriangles, fillTriangles;
Segs trSegs, trBorder, trHole;
std::vector<Segs> trHoles;
bool bMesh;
std::vector<int> idxBefore, idxAfter;
double dCut, dFill, dArea2D, dBeforeArea2D, dAfterArea2D;

double area(const V& a, const V& b, const V& c)
{
    return ((b.x - a.x) * (c.y - a.y) - (c.x - a.x) * (b.y - a.y)) / 2;
}

// z at p on the plane through t
double zAt(const T& t, const V& p)
{
    return (area(p, t[1], t[2]) * t[0].z + area(t[0], p, t[2]) * t[1].z + area(t[0], t[1], p) * t[2].z) / area(t[0], t[1], t[2]);
}

// even-odd test of p against the segments s
bool inside(const Segs& s, const V& p)
{
    bool b = false;
    for (auto& e : s)
        if ((e[0].y > p.y) != (e[1].y > p.y) && p.x < e[0].x + (p.y - e[0].y) * (e[1].x - e[0].x) / (e[1].y - e[0].y))
            b = !b;
    return b;
}

V vtx(CDT::Vertex_handle v) { return {v->point().x(), v->point().y(), v->info().z}; }

int get(const std::vector<V>& t, int nTrng, int nVtx, double* dX, double* dY, double* dZ)
{
    if (nTrng < 0 || nVtx < 0 || nVtx > 2 || nTrng >= (int)t.size() / 3)
        return 1;
    const V& p = t[nTrng * 3 + nVtx];
    *dX = p.x; *dY = p.y; *dZ = p.z;
    return 0;
}

// keeps the part of p where f >= 0 (Sutherland-Hodgman)
template<class F> std::vector<V> clip(const std::vector<V>& p, F f)
{
    std::vector<V> r;
    for (size_t i = 0; i < p.size(); i++)
    {
        const V& a = p[i];
        const V& b = p[(i + 1) % p.size()];
        double fa = f(a), fb = f(b), t = fa / (fa - fb);
        if (fa >= 0)
            r.push_back(a);
        if ((fa > 0 && fb < 0) || (fa < 0 && fb > 0))
            r.push_back({a.x + t * (b.x - a.x), a.y + t * (b.y - a.y), a.z + t * (b.z - a.z), a.d + t * (b.d - a.d)});
    }
    return r;
}

// fans p into triangles, returns their area, and adds those with volume times dSign > 0 to dVolume and t
double fan(const std::vector<V>& p, double dSign, double& dVolume, std::vector<V>& t)
{
    double dArea = 0;
    for (size_t i = 2; i < p.size(); i++)
    {
        double a = std::fabs(area(p[0], p[i - 1], p[i])), v = dSign * a * (p[0].d + p[i - 1].d + p[i].d) / 3;
        dArea += a;
        if (v > 0)
        {
            dVolume += v;
            t.insert(t.end(), {p[0], p[i - 1], p[i]});
        }
    }
    return dArea;
}

std::vector<T> triangles(const std::vector<V>& v, const std::vector<int>& idx, double& dArea)
{
    std::vector<T> r;
    dArea = 0;
    for (size_t i = 0; i < idx.size(); i += 3)
    {
        r.push_back({v[idx[i]], v[idx[i + 1]], v[idx[i + 2]]});
        dArea += std::fabs(area(r.back()[0], r.back()[1], r.back()[2]));
    }
    return r;
}

int calc()
{
    auto bad = [](const std::vector<V>& v, const std::vector<int>& idx)
    {
        return idx.empty() || idx.size() % 3 || std::any_of(idx.begin(), idx.end(), [&](int i) { return i < 0 || i >= (int)v.size(); });
    };
    if (bad(vtxBefore, idxBefore) || bad(vtxAfter, idxAfter))
        return 1;
    cutTriangles = {}; fillTriangles = {};
    dCut = dFill = dArea2D = 0;
    auto after = triangles(vtxAfter, idxAfter, dAfterArea2D);
    for (auto& t : triangles(vtxBefore, idxBefore, dBeforeArea2D))
        for (auto& u : after)
        {
            std::vector<V> p;
            for (auto v : u)
                p.push_back({v.x, v.y, v.z, v.z - zAt(t, v)});
            for (int k = 0, s = area(t[0], t[1], t[2]) > 0 ? 1 : -1; k < 3; k++)
                p = clip(p, [&](const V& q) { return s * area(t[k], t[(k + 1) % 3], q); });
            dArea2D += fan(p, 0, dFill, fillTriangles);
            fan(clip(p, [](const V& q) { return q.d; }), 1, dFill, fillTriangles);
            fan(clip(p, [](const V& q) { return -q.d; }), -1, dCut, cutTriangles);
        }
    return 0;
}

std::istream& operator>>(std::istream& s, V& v) { return s >> v.x >> v.y >> v.z; }

template<class E> bool read(const char* csName, std::vector<E>& v)
{
    std::ifstream f(csName);
    v.assign(std::istream_iterator<E>(f), {});
    return f.eof();
}
}

extern "C"
{
int TrDispose()
{
    trPoints = {}; trSegs = {}; trBorder = {}; trHole = {}; trHoles = {}; trTriangles = {};
    bMesh = false;
    return 0;
}

int TrCreate() { return TrDispose(); }
void TrSetPoint(double dX, double dY, double dZ) { trPoints.push_back({dX, dY, dZ}); }
void TrSetVincleSeg(double dXs, double dYs, double dZs, double dXe, double dYe, double dZe)
{
    trSegs.push_back({{{dXs, dYs, dZs}, {dXe, dYe, dZe}}});
}
void TrSetBorderSeg(double dXs, double dYs, double dZs, double dXe, double dYe, double dZe)
{
    TrSetVincleSeg(dXs, dYs, dZs, dXe, dYe, dZe);
    trBorder.push_back(trSegs.back());
}
void TrSetHoleSeg(double dXs, double dYs, double dZs, double dXe, double dYe, double dZe)
{
    TrSetVincleSeg(dXs, dYs, dZs, dXe, dYe, dZe);
    trHole.push_back(trSegs.back());
}
void TrAddHoleSeg() { trHoles.push_back(trHole); trHole = {}; }
int TrSetGenerateMesh(int bGenerateMesh) { bMesh = bGenerateMesh; return 0; }

int TrTriangulate()
{
    trTriangles = {};
    CDT cdt;
    try
    {
        auto insert = [&](const V& v) { auto h = cdt.insert({v.x, v.y}); h->info().z = v.z; return h; };
        for (auto& v : trPoints)
            insert(v);
        for (auto& s : trSegs)
            cdt.insert_constraint(insert(s[0]), insert(s[1]));
        if (cdt.dimension() < 2)
            return 1;
        for (auto f : cdt.finite_face_handles())
        {
            auto p = CGAL::centroid(cdt.triangle(f));
            V c = {p.x(), p.y()};
            bool b = trBorder.empty() || inside(trBorder, c);
            for (auto& h : trHoles)
                b = b && !inside(h, c);
            f->set_in_domain(b);
        }
        if (bMesh)
        {
            CDT old = cdt;
            auto f = cdt.incident_faces(cdt.infinite_vertex()), e = f;
            do
            {
                int i = f->index(cdt.infinite_vertex());
                if (trBorder.empty())
                    cdt.insert_constraint(f->vertex(cdt.cw(i)), f->vertex(cdt.ccw(i)));
            }
            while (++f != e);
            CGAL::refine_Delaunay_mesh_2(cdt, CGAL::Delaunay_mesh_size_criteria_2<CDT>(), true);
            for (auto v : cdt.finite_vertex_handles())
                if (std::isnan(v->info().z))
                {
                    auto f = old.locate(v->point());
                    if (old.is_infinite(f))
                        f = f->neighbor(f->index(old.infinite_vertex()));
                    v->info().z = zAt({vtx(f->vertex(0)), vtx(f->vertex(1)), vtx(f->vertex(2))}, vtx(v));
                }
        }
        for (auto f : cdt.finite_face_handles())
            if (f->is_in_domain())
                for (int i = 0; i < 3; i++)
                    trTriangles.push_back(vtx(f->vertex(i)));
    }
    catch (...)
    {
        return 2;
    }
    return 0;
}

int TrGetTrianglesCount() { return trTriangles.size() / 3; }
int TrGetVtxTriangleAt(int nTrng, int nVtx, double* dX, double* dY, double* dZ) { return get(trTriangles, nTrng, nVtx, dX, dY, dZ); }

int CFCreate()
{
    vtxBefore = {}; vtxAfter = {}; idxBefore = {}; idxAfter = {}; cutTriangles = {}; fillTriangles = {};
    dCut = dFill = dArea2D = dBeforeArea2D = dAfterArea2D = 0;
    return 0;
}

void CFSetPoint(double dX, double dY, double dZ) { vtxBefore.push_back({dX, dY, dZ}); }
void CFProjectSetPoint(double dX, double dY, double dZ) { vtxAfter.push_back({dX, dY, dZ}); }
void CFSetIndex(int nIndex) { idxBefore.push_back(nIndex); }
void CFProjectSetIndex(int nIndex) { idxAfter.push_back(nIndex); }
double CFGetCut() { return dCut; }
double CFGetFill() { return dFill; }
double CFGetArea2D() { return dArea2D; }
double CFGetBeforeArea2D() { return dBeforeArea2D; }
double CFGetAfterArea2D() { return dAfterArea2D; }
int CFGetFillTrianglesCount() { return fillTriangles.size() / 3; }
int CFGetCutTrianglesCount() { return cutTriangles.size() / 3; }
int CFGetVtxFillTriangleAt(int nTrng, int nVtx, double* dX, double* dY, double* dZ) { return get(fillTriangles, nTrng, nVtx, dX, dY, dZ); }
int CFGetVtxCutTriangleAt(int nTrng, int nVtx, double* dX, double* dY, double* dZ) { return get(cutTriangles, nTrng, nVtx, dX, dY, dZ); }

int CFCalcVolume(const char* csDetailFilePath)
{
    int r = calc();
    if (r)
        return r;
    FILE* f = fopen(csDetailFilePath, "w");
    if (!f)
        return 2;
    fprintf(f, "Cut %g\nFill %g\nArea2D %g\nBeforeArea2D %g\nAfterArea2D %g\nCutTriangles %d\nFillTriangles %d\n", dCut, dFill,
        dArea2D, dBeforeArea2D, dAfterArea2D, CFGetCutTrianglesCount(), CFGetFillTrianglesCount());
    return fclose(f) ? 2 : 0;
}

int CFCalcVolumeEX(const char* vtxTerrainName, const char* idxTerrainName, const char* vtxProjectName, const char* idxProjectName)
{
    if (!read(vtxTerrainName, vtxBefore) || !read(idxTerrainName, idxBefore) || !read(vtxProjectName, vtxAfter) || !read(idxProjectName, idxAfter))
        return 2;
    return calc();
}
}
