/*
 * Mutable pair of two same-typed values, X and Y.
 */
namespace Framework.Maths
{
    public struct Point2<T>
    {
        public T X;
        public T Y;

        public Point2(T x, T y)
        {
            X = x;
            Y = y;
        }
    }
}
