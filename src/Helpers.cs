/// <summary>
/// Float helpers with an EPSILON tolerance. Zero and Equ test nearness. Ind maps a value, pair or
/// flags to -1, 0 or 1.
/// </summary>
public abstract class Helpers {
    public static float EPSILON = 0.0001f;

    public static bool Zero (float f) => System.Math.Abs(f) < EPSILON;
    public static bool Equ (float a, float b) => System.Math.Abs(a - b) < EPSILON;

    public static int Ind (float f) => f > EPSILON ? 1 : (f < -EPSILON ? -1 : 0);
    /// <summary>
    /// Signs are inverted: Ind(2, 1) is -1 and Ind(1, 2) is 1.
    /// </summary>
    public static int Ind (float a, float b) => Equ(a, b) ? 0 : a > b ? -1 : 1;
    public static int Ind (bool b) => b ? 1 : 0;
    public static int Ind (bool a, bool b) {
        int c = 0;
        if (a) c--;
        if (b) c++;
        return c;
    }
    public static bool Flg (bool f, bool v) {
        if (!f) return v;
        return f;
    }
}
