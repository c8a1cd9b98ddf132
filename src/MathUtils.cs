/*
 * Static helpers for Unity transforms and 2D geometry. They split a TRS matrix into position,
 * rotation and scale, each rounded to three decimal places, and can apply these to a Transform.
 * They also find where 2D lines and segments cross, using parametric cross products.
 */
using UnityEngine;

internal static class MathUtils {
    public static void FromMatrix4x4(Transform _transform, Matrix4x4 matrix) {
        // Scale is set as localScale, but rotation and position are set in world space.
        _transform.localScale = GetScale(matrix);
        _transform.rotation = GetRotation(matrix);
        _transform.position = GetPosition(matrix);
    }

    public static Matrix4x4 CreateMatrix(Vector3 pos, Vector3 rot, Vector3 scale) {
        return Matrix4x4.TRS(pos, Quaternion.Euler(rot), scale);
    }

    public static Quaternion GetRotation(Matrix4x4 matrix) {
        // Column 2 is used as the forward axis and column 1 as up; LookRotation normalizes both,
        // so scale in the columns does not affect the result.
        var vx = Vector4Round(matrix.GetColumn(2));
        var vy = Vector4Round(matrix.GetColumn(1));
        return Quaternion.LookRotation(new Vector3(vx.x, vx.y, vx.z), new Vector3(vy.x, vy.y, vy.z));
    }

    public static Vector3 GetEulerAngles(Matrix4x4 matrix) {
        var euler = GetRotation(matrix).eulerAngles;
        euler = Vector3Round(euler);
        return euler;
    }

    public static Vector3 GetPosition(Matrix4x4 matrix) {
        var v = Vector4Round(matrix.GetColumn(3));
        return new Vector3(v.x, v.y, v.z);
    }

    public static Vector3 GetScale(Matrix4x4 matrix) {
        // Each axis scale is the length of its column, so column (2,0,0,0) gives 2; a negative
        // scale comes back positive because lengths are never negative.
        var x = Vector4Round(matrix.GetColumn(0));
        var y = Vector4Round(matrix.GetColumn(1));
        var z = Vector4Round(matrix.GetColumn(2));
        return new Vector3(FloatRound(x.magnitude), FloatRound(y.magnitude), FloatRound(z.magnitude));
    }

    public static bool IsEqual(float a, float b) {
        // Mathf.Epsilon is the smallest positive float, so this is almost an exact equality test.
        if (a >= b - Mathf.Epsilon && a <= b + Mathf.Epsilon)
            return true;
        return false;
    }
    public static Vector4 Vector4Round(Vector4 v) {
        // Rounds each component to three decimals: 1.23456 becomes 1234.56, rounds to 1235, and
        // comes back as 1.235.
        v *= 1000f;
        v.x = Mathf.Round(v.x);
        v.y = Mathf.Round(v.y);
        v.z = Mathf.Round(v.z);
        v.w = Mathf.Round(v.w);
        v /= 1000f;
        return v;
    }

    public static Vector3 Vector3Round(Vector3 v) {
        v *= 1000f;
        v.x = Mathf.Round(v.x);
        v.y = Mathf.Round(v.y);
        v.z = Mathf.Round(v.z);
        v.x = Mathf.Round(v.x);
        v /= 1000f;
        return v;
    }

    public static float FloatRound(float v) {
        v *= 1000f;
        v = Mathf.Round(v);
        v /= 1000f;
        return v;
    }

    public static float crossProduct2Vector(Vector2 A, Vector2 B, Vector2 C, Vector2 D) {
        // This is the 2D cross product (B−A)×(D−C); zero means the two lines are parallel.
        return (D.y - C.y) * (B.x - A.x) - (D.x - C.x) * (B.y - A.y);
    }

    public static bool IsLineIntersect(Vector2 A, Vector2 B, Vector2 C, Vector2 D, ref float S, ref float T) {
        // Zero-length input and parallel or collinear lines return false and leave S and T
        // unchanged.
        if ((A.x == B.x && A.y == B.y)
            || (C.x == D.x && C.y == D.y)) {
            return false;
        }

        var denominator = crossProduct2Vector(A, B, C, D);
        if (denominator == 0f) {
            return false;
        }

        // S is the fraction along AB and T the fraction along CD where the lines meet. For A(0,0),
        // B(2,0), C(1,-1), D(1,1) the denominator is 4 and S = T = 0.5, which is the point (1,0).
        S = crossProduct2Vector(C, D, C, A) / denominator;
        T = crossProduct2Vector(A, B, C, A) / denominator;
        return true;
    }

    public static bool IsSegmentIntersect(Vector2 A, Vector2 B, Vector2 C, Vector2 D) {
        float S = 0f, T = 0f;
        if (IsLineIntersect(A, B, C, D, ref S, ref T)
            && S >= 0f && S <= 1f && T >= 0f && T <= 1f) {
            return true;
        }
        return false;
    }

    public static Vector2 get_intersect_point(Vector2 A, Vector2 B, Vector2 C, Vector2 D) {
        float S = 0f, T = 0f;

        if (IsLineIntersect(A, B, C, D, ref S, ref T)) {
            Vector2 vt;
            vt.x = A.x + S * (B.x - A.x);
            vt.y = A.y + S * (B.y - A.y);
            return vt;
        }

        // Parallel or degenerate input also returns Vector2.zero, so a caller cannot tell it apart
        // from a real crossing at the origin.
        return Vector2.zero;
    }

    public static float RADIANS_TO_DEGREES(float angle)
    {
        return angle * (180f / (float)System.Math.PI); //57.29578f
    }

    public static float DEGREES_TO_RADIANS(float angle)
    {
        return angle * ((float)System.Math.PI / 180f); //0.017453292f
    }
}
