/*
 * Names three option sets for the service: four sides plus a diagonal edge, four algorithm
 * choices, and two diagonal directions.
 */
namespace GeostatisticalServices.Service
{
    public enum EdgeType
    {
        Left,
        Top,
        Bottom,
        Right,
        Diagonal
    }

    public enum AlgorithmType
    {
        Convergent,
        MoveAvage,
        MiniCurvature,
        CosExpansion
    }

    public enum DiagonalType
    {
        LeftTop2RightBottom,
        RightTop2LeftBottom
    }
}
