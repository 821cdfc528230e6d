/*
 * Collects static helpers used across the game: clamping and easing math, angle and cyclic
 * distances, square-root-free length estimates, a pair of 16-bit multiply-with-carry random
 * generators, shuffles and random picks, sorted insertion, HSV conversion, byte and string
 * conversion, overlap tests and editor-only asserts. Console commands take two steps:
 * SplitArguments breaks a command line into words, and ExecuteCommand treats the first word as a
 * method name to find by reflection and passes the rest as arguments. The only shared state is two
 * random sources. One is a System.Random used by the shuffles; the other is the two seed fields
 * that RandomUInt advances on every call.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Reflection;
using System.Collections.Generic;
using System.Text;
using System.Diagnostics;
using Debug = UnityEngine.Debug;

/// <summary>
/// Attribute for specifying a method as scriptable console command.
/// 
/// Characteristics of these methods and their parameters:
/// - They can have an arbitrary number of parameters, from 0 to N.
/// - The console passes arguments according to the method's parameters from left to right.
/// - Arguments of type string accept multiple words in quotes ("or'). Without quotes, spaces introduce a new argument.
/// - Arguments of non-string type must implement a static Parse method that accepts a string as parameter.
/// - If a string argument is not supplied, it is set to string.Empty, other types are set to a new default object.
/// </summary>
public sealed class Command : Attribute
{
    // No members so far
}

/// <summary>
/// Contains extra utility/algorithm methods.
/// </summary>
public static class Utility
{
    /// <summary>
    /// The Shuffle overloads that take no generator use this one, and so does the ICollection
    /// overload when it is passed null.
    /// </summary>
    static System.Random myRandom = new System.Random();

    #region extra linq

    /// <summary>
    /// Sort the specified array using the specified comparison.
    /// </summary>
    /// <param name="array">Array.</param>
    /// <param name="comparison">Comparison.</param>
    public static T[] Sort<T>(T[] array, Comparison<T> comparison)
    {
        // Sorts a copy, so the caller's array keeps its original order. List.Sort is not stable,
        // so equal elements may change places.
        var tempList = new List<T>(array);
        tempList.Sort(comparison);
        return tempList.ToArray();
    }

    public static float Clamp01(float value)
    {
        // A value exactly on a bound returns that bound. NaN fails both tests and comes back
        // unchanged.
        if (value >= 1.0f)
        {
            return 1.0f;
        }

        if (value <= 0.0f)
        {
            return 0.0f;
        }

        return value;
    }

    public static float Clamp(float value, float min, float max)
    {
        // Max is tested first, so when min is greater than max, any value at or above max returns
        // max.
        if (value >= max)
        {
            return max;
        }

        if (value <= min)
        {
            return min;
        }

        return value;
    }

    public static float SmoothStep01(float value)
    {
        // This is the Hermite curve 3v²−2v³. It maps 0 to 0, 0.5 to 0.5 and 1 to 1, with zero
        // slope at both ends. Inputs outside [0,1] are not clamped.
        return value * value * (3.0f - 2.0f * value);
    }

    public static float SmoothStep(float from, float to, float value)
    {
        value = SmoothStep01(value);
        // Blends with the eased weight. For example, from 10 to 20 at value 0.25 gives a weight of
        // 0.15625 and a result of 11.5625.
        return (1.0f - value) * from + value * to;
    }

    public static Quaternion QuaternionSmoothDamp(Quaternion current, Quaternion target, ref Vector3 currentVelocity, float smoothTime)
    {
        // Damps the tip of the forward axis, scaled to length 20, rather than the rotation itself.
        // The result is rebuilt from direction alone with world up, so any roll in current or
        // target is lost.
        Vector3 c = current * Vector3.forward * 20.0f;
        Vector3 t = target * Vector3.forward * 20.0f;
        // The caller must keep currentVelocity between frames, because SmoothDamp reads and
        // updates it on each call.
        Vector3 smoothed = Vector3.SmoothDamp(c, t, ref currentVelocity, smoothTime);

        return Quaternion.LookRotation(smoothed.normalized);
    }

    public static Vector3 VectorMult(Vector3 a, Vector3 b)
    {
        return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
    }

    public static Quaternion QuaternionSmoothDamp(Quaternion current, Quaternion target, ref Vector3 fwdVelocity, ref Vector3 upVelocity, float smoothTime)
    {
        // The forward and up tips are damped separately so that roll is kept, and each axis needs
        // its own persistent velocity.
        Vector3 cFwd = current * Vector3.forward * 20.0f;
        Vector3 tFwd = target * Vector3.forward * 20.0f;

        Vector3 cUp = current * Vector3.up * 20.0f;
        Vector3 tUp = target * Vector3.up * 20.0f;

		Vector3 smoothedFwd = Vector3.SmoothDamp(cFwd, tFwd, ref fwdVelocity, smoothTime);
        Vector3 smoothedUp = Vector3.SmoothDamp(cUp, tUp, ref upVelocity, smoothTime);

        return Quaternion.LookRotation(smoothedFwd.normalized, smoothedUp.normalized);
    }

    public static float EaseInCubic(float t, float start, float change)
    {
        // Cubic ease-in with t expected in [0,1]. For example, t 0.5, start 0 and change 10 give
        // 1.25.
        return change * t * t * t + start;
    }

    public static float EaseOutCubic(float t, float start, float change)
    {
        // Shifting t to t−1 makes the cubic start steep and flatten out. For example, t 0.5, start
        // 0 and change 10 give 10*(−0.125+1) = 8.75.
        t--;
        return change * (t * t * t + 1) + start;
    }

    public static Color RGBLerp(Color c1, Color c2, float value)
    {
        // Alpha is not interpolated, because the three-argument Color constructor sets it to 1.
        return new Color( c1.r + (c2.r - c1.r) * value, 
                         c1.g + (c2.g - c1.g) * value, 
                         c1.b + (c2.b - c1.b) * value );
    }

    /// <summary>
    /// Returns the shorter way around the circle between two angles taken in [0,360), and sets
    /// direction to +1 for increasing angle or −1 for decreasing. For example, current 350 and
    /// target 10 take the else branch: inverse is 340 and regular is 20, so it returns 20 with
    /// direction +1.
    /// </summary>
    public static float DeltaAngle(float current, float target, out float direction)
    {
        float regularDelta;
        float inverseDelta;

        if (current < target)
        {
            regularDelta = target - current;
            inverseDelta = 360 - target + current;
        }
        else
        {
            inverseDelta = current - target;
            regularDelta = 360 - current + target;
        }
    
        // Ties, such as angles exactly 180 apart, fall through to direction −1. Equal angles also
        // return 0 with direction −1.
        if (regularDelta < inverseDelta)
        {
            direction = 1.0f;
            return regularDelta;
        }

        direction = -1.0f;
        return inverseDelta;
    }

    /// <summary>
    /// Applies the same shortest-way rule on an integer ring of cyclicLength steps. For example,
    /// current 1 and target 6 on a ring of length 8 give regular 5 and inverse 3, so it returns 3
    /// with direction −1.
    /// </summary>
    public static int CyclicDistanceTo(int current, int target, int cyclicLength, out int direction)
    {
        int regularDelta;
        int inverseDelta;

        if (current < target)
        {
            regularDelta = target - current;
            inverseDelta = cyclicLength - target + current;
        }
        else
        {
            inverseDelta = current - target;
            regularDelta = cyclicLength - current + target;
        }
    
        if (regularDelta < inverseDelta)
        {
            direction = 1;
            return regularDelta;
        }

        direction = -1;
        return inverseDelta;
    }

    #endregion

    #region Quaternions

    public static Quaternion QuaternionFromPitch(float angleY)
    {
        // Builds a rotation about the Y axis directly from the sine and cosine of half the angle.
        // The result is a unit quaternion that turns by angleY degrees about world up.
        float halfRad = angleY * 0.5f * Mathf.Deg2Rad;
        return new Quaternion(0, Mathf.Sin(halfRad), 0, Mathf.Cos(halfRad));
    }

    public static Quaternion QuaternionFromNormal(Vector3 normal)
    {
        // This forward is perpendicular to the normal, since its dot product with (x,y,z) is
        // −zy+yz = 0, so LookRotation can align local up with the normal.
        Vector3 forward = new Vector3(0.0f, -normal.z, normal.y);
        return Quaternion.LookRotation(forward, normal);
    }

    #endregion

    #region Distances

    public static float ApproximateDistance(Vector3 a, Vector3 b)
    {
        // Estimates distance without a square root, by passing the difference vector to
        // ApproximateLength.
        return ApproximateLength(b - a);
    }

    public static float ApproximateLength(Vector3 v)
    {
        float arr0 = v.x;
        if (arr0 < 0.0f)
        {
            arr0 = -arr0;
        }

        float arr1 = v.y;
        if (arr1 < 0.0f)
        {
            arr1 = -arr1;
        }

        float arr2 = v.z;
        if (arr2 < 0.0f)
        {
            arr2 = -arr2;
        }

        // Two swaps move the largest absolute component into arr0. The other two need no order
        // because they share one weight.
        if (arr0 < arr1)
        {
            float temp = arr0;
            arr0 = arr1;
            arr1 = temp;
        }

        if (arr0 < arr2)
        {
            float temp = arr0;
            arr0 = arr2;
            arr2 = temp;
        }

        // Weights the largest component by 15/16 and the other two by 3/8. For example, (3,4,0)
        // gives 4*0.9375+3*0.375 = 4.875, where the true length is 5.
        return arr0 * 0.9375f + (arr1 + arr2) * 0.375f;
    }

    public static float ApproximateLength(float x, float y)
    {
        float arr0 = x;
        if (arr0 < 0.0f)
        {
            arr0 = -arr0;
        }

        float arr1 = y;
        if (arr1 < 0.0f)
        {
            arr1 = -arr1;
        }

        float divR;
        float divRR;
        if (arr0 > arr1 )
        {
            divR = arr0;
            divRR = arr1;
        }
        else
        {
            divR = arr1;
            divRR = arr0;
        }

        // Two-dimensional version with different weights. For example, (3,4) gives
        // 4*0.941246+3*0.41 = 4.994984, where the true length is 5.
        return divR * 0.941246f + divRR * 0.41f;
    }

    #endregion

    #region Random

    /// <summary>
    /// These are the states of the two generators that RandomUInt advances. They start from fixed
    /// values, so the sequence is the same on every run and is shared by all callers.
    /// </summary>
    static uint seed_z = 362436069;
    static uint seed_w = 521288629;
    public static bool IsPowerOfTwo(uint x)
    {
        // Also returns true for 0, since 0 & (0−1) is 0 when unsigned arithmetic wraps.
        return (x & (x - 1)) == 0;
    }

    public static uint RandomUInt()
    {
        // Each seed takes one multiply-with-carry step: its low 16 bits are multiplied by a
        // constant and its old high half is added as the carry. The result shifts z's low 16 bits
        // up and adds all of w, wrapping on overflow.
        seed_z = 36969 * (seed_z & 65535) + (seed_z >> 16);
        seed_w = 18000 * (seed_w & 65535) + (seed_w >> 16);
        return (seed_z << 16) + seed_w;
    }

    /// <summary>
    /// Random.Range returns in the interval [0, 1[. We can't replace the UnityEngine.Random in the
    /// majority of spots without a lot of work. So this implements a close enough interval [0, 1[
    /// based on a fast rand generation.
    /// </summary>
    public static float RandomFloat()
    {
        // Note: this will be broken slightly with certain inputs
        // Max 32-bit value * 2.3283064e-10f =~ 0.999999f (the max value before wrap around)
        return RandomUInt() * 2.3283064e-10f;
    }

    /// <summary>
    /// Scales the unit value, so results lie in [0, max).
    /// </summary>
    public static float RandomFloat(float max)
    {
        return RandomFloat() * max;
    }

    public static float RandomFloat(float min, float max)
    {
        // Maps the unit value onto [min, max). For example, min 2, max 6 and a unit value of 0.5
        // give 4.
        return min + RandomFloat() * (max - min);
    }

    /// <summary>
    /// Extension method that picks an element with UnityEngine.Random, whose integer Range excludes
    /// its upper bound. A null or empty array returns default(T).
    /// </summary>
    public static T Random<T>(this T[] list)
    {
        if (list == null || list.Length <= 0)
        {
            return default(T);
        }

        if (list.Length == 1)
        {
            return list[0];
        }

        int index = UnityEngine.Random.Range(0, list.Length);
        return list[index];
    }

    /// <summary>
    /// Picks an element other than the one at notIndex and writes the chosen index back. Repeated
    /// calls with the same variable therefore never repeat the previous pick. A negative notIndex
    /// allows any element.
    /// </summary>
    public static T Random<T>(this T[] list, ref int notIndex)
    {
        if (list.Length <= 0)
        {
            return default(T);
        }

        if (list.Length == 1)
        {
            notIndex = 0;
            return list[0];
        }

        // Draws from one fewer slot and steps over notIndex. For example, with 4 elements and
        // notIndex 1, it draws from 0 to 2, and a draw of 1 or 2 becomes 2 or 3.
        int idx = UnityEngine.Random.Range(0, notIndex < 0 ? list.Length : list.Length - 1);
        if (notIndex >= 0 && idx >= notIndex) ++idx;
        notIndex = idx;
        return list[idx];
    }

    public static T Random<T>(this List<T> list)
    {
        if (list == null || list.Count <= 0)
        {
            return default(T);
        }

        if (list.Count == 1)
        {
            return list[0];
        }

        int index = UnityEngine.Random.Range(0, list.Count);
        return list[index];
    }

    // Knuth-Fisher-Yates shuffle
    public static T[] Shuffle<T>(T[] list)
    {
        return Shuffle(list, myRandom);
    }

    // Knuth-Fisher-Yates shuffle
    public static T[] Shuffle<T>(T[] list, System.Random rnd)
    {
        int n = list.Length;
        T temp = default(T);
        while (n >= 1)
        {
            --n;
            // Each step swaps slot n with a random slot in [n, Length), which can be n itself. The
            // passed array is changed in place and is also the one returned.
            int k = rnd.Next(n, list.Length);
            temp = list[k];
            list[k] = list[n];
            list[n] = temp;
        }

        return list;
    }

    public static T[] Shuffle<T>(ICollection<T> list)
    {
        return Shuffle(list, myRandom);
    }

    public static T[] Shuffle<T>(ICollection<T> list, System.Random random)
    {
        // Copies into a new array first, so the collection itself is left untouched.
        T[] elements = new T[list.Count];
        list.CopyTo(elements, 0);
        return Shuffle(elements, random ?? myRandom);
    }

    #endregion

    public static void InsertSorted<T>(List<T> sortedList, T newItem) where T : IComparable<T>
    {
        // The list must already be sorted by the same CompareTo. The two fast paths skip the
        // binary search: they append when the item sorts at or after the last element, and prepend
        // when it sorts at or before the first.
        if (sortedList.Count == 0 || sortedList[sortedList.Count - 1].CompareTo(newItem) <= 0)
        {
            sortedList.Add(newItem);
        }
        else if (sortedList[0].CompareTo(newItem) >= 0)
        {
            sortedList.Insert(0, newItem);
        }
        else
        {
            int index = sortedList.BinarySearch(newItem);
            // When the item is absent, BinarySearch returns the bitwise complement of its
            // insertion point. When an equal item is found, the new one is inserted at that
            // match's position, ahead of it.
            if (index < 0) index = ~index;
            sortedList.Insert(index, newItem);
        }
    }

    #region HSVColor

    public static Color HSVToRGB(float h, float s, float v, float alpha)
    {
        // In this grey case the alpha argument is not used, because the three-argument constructor
        // sets alpha to 1.
        if (s == 0f)
        {
            return new Color(v, v, v);
        }
    
        // h is in degrees and is split into a 60° sector i and a fraction f. For example, h 90, s
        // 1 and v 1 give i 1, f 0.5 and q 0.5, so the result is (0.5, 1, 0). i %= 6 folds 360 back
        // to sector 0.
        h /= 60f;
        int i = Convert.ToInt32(Mathf.Floor(h));
        float f = h - i;
        i %= 6;
        float p = v * (1 - s);
        float q = v * (1 - s * f);
        float t = v * (1 - s * (1 - f));
        switch (i)
        {
            case 0:
                return new Color(v, t, p, alpha);
            case 1:
                return new Color(q, v, p, alpha);
            case 2:
                return new Color(p, v, t, alpha);
            case 3:
                return new Color(p, q, v, alpha);
            case 4:
                return new Color(t, p, v, alpha);
            default:
                return new Color(v, p, q, alpha);
        }
    }

    #endregion

    #region Angles

    public static float NormalizeAngle(float angle)
    {
        // The C# % operator keeps the dividend's sign, so −30 stays −30 and is then shifted to
        // 330, while 370 becomes 10.
        angle %= 360.0f;
        if (angle < 0.0f)
        {
            angle += 360.0f;
        }
        return angle;
    }

    public static float NormalizeAngleTo90(float angle)
    {
        // Folds the same way into one 90° range, so 100 becomes 10 and −10 becomes 80.
        angle %= 90.0f;
        if (angle < 0.0f)
        {
            angle += 90.0f;
        }
        return angle;
    }
    #endregion

    #region Command execution

    /// <summary>
    /// Splits on spaces outside quotes, where double quotes and apostrophes each group words. An
    /// apostrophe inside double quotes is kept as text, and the reverse also holds. Every quote
    /// mark and every separating space becomes a newline, so quotes never reach the output and a
    /// newline in the input also splits. Empty pieces are dropped. For example, say "hi there" x
    /// gives [say, hi there, x].
    /// </summary>
    public static string[] SplitArguments(string commandLine)
    {
        char[] parmChars = commandLine.ToCharArray();
        bool inQuote = false;
        bool inApostrophe = false;
        for (int index = 0; index < parmChars.Length; index++)
        {
            if (parmChars[index] == '"' && !inApostrophe)
            {
                inQuote = !inQuote;
                parmChars[index] = '\n';
            }
            if (parmChars[index] == '\'' && !inQuote)
            {
                inApostrophe = !inApostrophe;
                parmChars[index] = '\n';
            }
            if (!inApostrophe && !inQuote && parmChars[index] == ' ')
                parmChars[index] = '\n';
        }
        return (new string(parmChars).Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries));
    }

    /// <summary>
    /// Execute a method of an object instance using reflection.
    /// All classes deriving from Script will automatically call this in OnMessage in order to allow console commands to be implemented via methods of console or script.
    /// Reflection makes calling console commands much slower than direct calls, but it is much more convenient to declare basic debug commands this way.
    /// Implement commands in script to make it cheaper and more free form than the core console commands.
    /// </summary>
    /// <returns><c>true</c>, if command was executed, <c>false</c> otherwise.</returns>
    /// <param name="instance">Instance.</param>
    /// <param name="args">Arguments.</param>
    public static bool ExecuteCommand<T>(T instance, string[] args)
    {
        try
        {
            BindingFlags right = BindingFlags.IgnoreCase | BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.InvokeMethod;
            BindingFlags flags = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.InvokeMethod;

            // args[0] is matched case-insensitively against public or non-public, instance or
            // static methods of T. The method must carry the Command attribute, otherwise the call
            // returns false. When several overloads share the name, GetMethod throws, and that is
            // logged and returned as false like any other failure.
            MethodInfo m = typeof(T).GetMethod(args[0], right);
            if (m == null || m.GetCustomAttributes(typeof(Command), true).Length == 0)
            {
                return false;
            }

            ParameterInfo[] parms = m.GetParameters();
            var p = new object[parms.Length];
            for (int i = 0; i < parms.Length; i++)
            {
                var type = parms[i].ParameterType;
                // args[i+1] feeds parameter i. Extra arguments are ignored, and missing ones
                // become string.Empty or a newly created default instance.
                if (i < args.Length - 1)
                {
                    if (type.Equals(typeof(string)))
                    {
                        p[i] = args[i + 1];
                    }
                    else
                    {
                        // Non-string parameters are converted through the type's static
                        // Parse(string). For example, an int parameter given "5" calls
                        // int.Parse("5").
                        var mParse = type.GetMethod("Parse", flags, null, new Type[] { typeof(string) }, null);
                        p[i] = mParse.Invoke(null, new object[] { args[i + 1] });
                    }
                }
                else if (type.Equals(typeof(string)))
                {
                    p[i] = string.Empty;
                }
                else
                {
                    // Value types get their zero value here. A class with no parameterless
                    // constructor makes CreateInstance throw, so the command returns false.
                    p[i] = Activator.CreateInstance(type);
                }
            }

            // A static command ignores instance. Exceptions thrown inside the command arrive
            // wrapped in TargetInvocationException and are logged by the catch below.
            m.Invoke(instance, p);
            return true;
        }
        catch (Exception e)
        {
            Debug.LogError(e);
            return false;
        }
    }
    #endregion

    #region SubArray and ReadLine

    public static byte[] SubArray(byte[] buf, int start, int len)
    {
        byte[] b = new byte[len];
        // Copies len bytes starting at start into a new array. BlockCopy throws if that range runs
        // past the end of buf.
        System.Buffer.BlockCopy(buf, start, b, 0, len);
        return b;
    }

    public static byte[] ToBytes(string str)
    {
        byte[] b = new byte[str.Length];
        for (int i = 0; i < b.Length; i++)
        {
            char c = str[i];
            // Converts one char to one byte. Codes 1 to 255 are kept as they are, while '\0' and
            // anything above 255 become '?'.
            b[i] = (0 < c && c <= 255) ? (byte)c : (byte)'?'; 
        }
        return b;
    }

    public static string ToString(byte[] bytes)
    {
        StringBuilder sb = new StringBuilder(bytes.Length);
        for (int i = 0; i < bytes.Length; i++)
        {
            // Each byte becomes the char with the same code, which reverses ToBytes for codes 1 to
            // 255.
            sb.Append((char)bytes[i]);
        }
        return sb.ToString();
    }

    #endregion

    #region BoundsOverlap /  RectOverlap

    public static bool DoesBoundsOverlap(Bounds a, Bounds b)
    {
        Vector3 aMin = a.center - a.extents;
        Vector3 aMax = a.center + a.extents;
        Vector3 bMin = b.center - b.extents;
        Vector3 bMax = b.center + b.extents;

        // The per-axis comparisons are inclusive, so boxes that only touch at a face count as
        // overlapping.
        return aMin.x <= bMax.x && bMin.x <= aMax.x 
            && aMin.y <= bMax.y && bMin.y <= aMax.y 
            && aMin.z <= bMax.z && bMin.z <= aMax.z;
    }

    #endregion

    public static int CountChars(string str, char chr)
    {
        int count = 0;
        foreach (char c in str)
            if (c == chr)
                count++;
        return count;
    }

    #region Circle Line Segment Intersection

    /// <summary>
    /// Solves |p1 + t·v − q|² = r² for t, and a root within [0,1] means the segment crosses the
    /// circle's edge. A segment lying wholly inside the circle has both roots outside [0,1], so it
    /// returns false.
    /// </summary>
    public static bool CircleLineSegmentIntersectionTest(Vector2 p1, Vector2 p2, Vector2 q, float r)
    {
        Vector2 v = p2 - p1;
        Vector2 w = p1 - q;
        float a = Vector2.Dot(v, v);
        float b = 2 * Vector2.Dot(w, v);
        float d = Vector2.Dot(w, w) - r * r;
        float det = b * b - 4 * a * d;

        if (det < 0) { return false; }
        det = Mathf.Sqrt(det);

        float t0 = (-b + det) / (2 * a);
        float t1 = (-b - det) / (2 * a);

        if (t0 >= 0 && t0 <= 1) { return true; }
        if (t1 >= 0 && t1 <= 1) { return true; }
        return false;
    }

    #endregion

    public static void Fill<T>(T[] array, T value)
    {
        for (int i = 0; i < array.Length; ++i)
            array[i] = value;
    }

    /// <summary>
    /// Compiled only when UNITY_EDITOR is defined. Elsewhere the calls and their argument
    /// expressions are removed entirely. Debug.Break pauses the editor after logging.
    /// </summary>
    [Conditional("UNITY_EDITOR")]
    public static void Assert(object condition)
    {
        if (condition == null)
        {
            Debug.LogError("Assert failed: Null Reference");
            Debug.Break();
        }
    }

    [Conditional("UNITY_EDITOR")]
    public static void Assert(bool condition)
    {
        if (!condition)
        {
            Debug.LogError("Assert failed");
            Debug.Break();
        }
    }

    /// <summary>
    /// Counts occurrences in first-seen order using the default equality comparer. FindIndex makes
    /// each insert scan all unique values found so far. For example, {a,b,a} gives unique [a,b] and
    /// counts [2,1].
    /// </summary>
    public static void CountElements<T>(System.Collections.Generic.IEnumerable<T> array, out T[] unique, out int[] counts)
    {
        var cmp = EqualityComparer<T>.Default;

        List<T> listUnique = new List<T>();
        List<int> listCounts = new List<int>();

        foreach (T elem in array)
        {
            int index = listUnique.FindIndex(e => cmp.Equals(e, elem));
            if (index < 0)
            {
                listUnique.Add(elem);
                listCounts.Add(1);
            }
            else
            {
                listCounts[index]++;
            }
        }

        unique = listUnique.ToArray();
        counts = listCounts.ToArray();
    }

    /// <summary>
    /// Searches depth-first, testing a node before its children in child order, and returns the
    /// first match or null.
    /// </summary>
    public static Transform FindChildRecursive(Transform t, string name)
    {
        if (t.name == name)
        {
            return t;
        }

        for (int i = 0; i < t.childCount; ++i)
        {
            Transform child = FindChildRecursive(t.GetChild(i), name);
            if (child != null)
            {
                return child;
            }
        }

        return null;
    }

    /// <summary>
    /// Both ends are inclusive, so 5.RangeOf(1,5) is true.
    /// </summary>
    public static bool RangeOf<T>(this T number, T min, T max) where T : IComparable<T>
    {
        return number.CompareTo(min) >= 0 && number.CompareTo(max) <= 0;
    }
}
