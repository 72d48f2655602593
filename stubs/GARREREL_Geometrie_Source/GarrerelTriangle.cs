// Replacement for the outside library GARREREL_Geometrie_Source, which no registry serves: a triangle of three 3-D points.
using System.Numerics;

namespace GARREREL_Geometrie_Source.SourceTriangle
{
    public class GarrerelTriangle : ITriangle
    {
        public Vector3 P1 { get; set; }
        public Vector3 P2 { get; set; }
        public Vector3 P3 { get; set; }
    }
}
