// Replacement for the outside library GARREREL_Geometrie_Source, which no registry serves: what the mesh
// generator and the mesh writer need of a triangle type.
using System.Numerics;

namespace GARREREL_Geometrie_Source
{
    public interface ITriangle
    {
        Vector3 P1 { get; set; }
        Vector3 P2 { get; set; }
        Vector3 P3 { get; set; }
    }
}
