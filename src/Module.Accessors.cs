/*
 * Treats raw pointers as engine objects and reads or writes their fields at fixed byte offsets, so
 * every offset here must match the layout the rest of the engine uses. Constructors fill colors,
 * vectors, bounding volumes, configuration defaults and BSP entity and face records. CVector3
 * helpers write into a caller-supplied result and return it for chaining. Float math wrappers
 * widen to double and narrow back. The remaining methods are getters and setters over CConfig,
 * CResourceLocator and CBSP, plus teardown helpers whose ScalarDelete forms run the destructor
 * first and free the object itself only when bit 0 of flags is set.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

using BSPViewer.Engine;
using BSPViewer.Types;
using BSPViewer.Utils;

internal partial class Module
{
    /// <summary>
    /// Copies the four channel bytes one at a time, so it works for any alignment and also when
    /// self and Color are the same object.
    /// </summary>
    [SpecialName]
    public static unsafe CColor* CColor_Construct(CColor* self, CColor* Color)
    {
        byte* target = (byte*)self;
        byte* source = (byte*)Color;
        target[0] = source[0];
        target[1] = source[1];
        target[2] = source[2];
        target[3] = source[3];
        return self;
    }

    /// <summary>
    /// Channels land in R, G, B, A order at bytes 0 to 3. CLogObject_GetColor copies the same four
    /// bytes, and CText_Render reads bytes 0 to 2 as red, green and blue.
    /// </summary>
    [SpecialName]
    public static unsafe CColor* CColor_Construct(CColor* self, byte R, byte G, byte B, byte A)
    {
        byte* target = (byte*)self;
        target[0] = R;
        target[1] = G;
        target[2] = B;
        target[3] = A;
        return self;
    }

    /// <summary>
    /// Writes nothing, so the color keeps whatever bytes were already in the memory; callers that
    /// need a defined value must use one of the other overloads.
    /// </summary>
    [SpecialName]
    public static unsafe CColor* CColor_Construct(CColor* self)
    {
        return self;
    }

    /// <summary>
    /// Copies X at offset 0 and Y at offset 4; CFreeLookCamera_GetAngles fills a CVector2 with the
    /// same two-float layout.
    /// </summary>
    [SpecialName]
    public static unsafe CVector2* CVector2_Construct(CVector2* self, CVector2* Vector)
    {
        ((float*)self)[0] = ((float*)Vector)[0];
        ((float*)self)[1] = ((float*)Vector)[1];
        return self;
    }

    /// <summary>
    /// Stores X then Y as two consecutive floats and returns self.
    /// </summary>
    [SpecialName]
    public static unsafe CVector2* CVector2_Construct(CVector2* self, float X, float Y)
    {
        ((float*)self)[0] = X;
        ((float*)self)[1] = Y;
        return self;
    }

    /// <summary>
    /// Leaves both floats untouched, like the default CColor constructor.
    /// </summary>
    [SpecialName]
    public static unsafe CVector2* CVector2_Construct(CVector2* self)
    {
        return self;
    }

    /// <summary>
    /// A vector is three consecutive floats, X, Y and Z; the bounding box, bounding sphere and
    /// camera code all index into this same layout.
    /// </summary>
    [SpecialName]
    public static unsafe CVector3* CVector3_Construct(CVector3* self, CVector3* Vector)
    {
        float* target = (float*)self;
        float* source = (float*)Vector;
        target[0] = source[0];
        target[1] = source[1];
        target[2] = source[2];
        return self;
    }

    [SpecialName]
    public static unsafe CVector3* CVector3_Construct(CVector3* self, float X, float Y, float Z)
    {
        float* target = (float*)self;
        target[0] = X;
        target[1] = Y;
        target[2] = Z;
        return self;
    }

    /// <summary>
    /// Leaves the three floats untouched, so the vector holds whatever the memory already held.
    /// </summary>
    [SpecialName]
    public static unsafe CVector3* CVector3_Construct(CVector3* self)
    {
        return self;
    }

    /// <summary>
    /// Components must point to at least three readable floats, taken in X, Y, Z order; no count is
    /// checked.
    /// </summary>
    [SpecialName]
    public static unsafe CVector3* CVector3_Construct(CVector3* self, float* Components)
    {
        float* target = (float*)self;
        target[0] = Components[0];
        target[1] = Components[1];
        target[2] = Components[2];
        return self;
    }

    /// <summary>
    /// Stores self plus Vector in result and returns result so calls can be chained. Z and Y are
    /// summed into locals before anything is written, so result may be the same memory as either
    /// input: (1, 2, 3) plus (4, 5, 6) yields (5, 7, 9) even when result is self.
    /// </summary>
    public static unsafe CVector3* CVector3_Add(CVector3* self, CVector3* result, CVector3* Vector)
    {
        float* v = (float*)self;
        float* o = (float*)Vector;
        float* r = (float*)result;
        float z = o[2] + v[2];
        float y = o[1] + v[1];
        r[0] = o[0] + v[0];
        r[1] = y;
        r[2] = z;
        return result;
    }

    /// <summary>
    /// Adds Vector into self component by component and returns self; with Vector equal to self
    /// each component doubles.
    /// </summary>
    public static unsafe CVector3* CVector3_AddAssign(CVector3* self, CVector3* Vector)
    {
        float* v = (float*)self;
        float* o = (float*)Vector;
        v[0] = o[0] + v[0];
        v[1] = o[1] + v[1];
        v[2] = o[2] + v[2];
        return self;
    }

    /// <summary>
    /// Writes the component-wise negation into result. Reading Y and Z into locals first keeps
    /// result == self valid, e.g. (1, -2, 3) becomes (-1, 2, -3).
    /// </summary>
    public static unsafe CVector3* CVector3_Negate(CVector3* self, CVector3* result)
    {
        float* v = (float*)self;
        float* r = (float*)result;
        float z = -v[2];
        float y = -v[1];
        r[0] = -v[0];
        r[1] = y;
        r[2] = z;
        return result;
    }

    /// <summary>
    /// Computes self minus Vector, not the reverse: (5, 5, 5) minus (1, 2, 3) gives (4, 3, 2). As
    /// in CVector3_Add, result may alias either input.
    /// </summary>
    public static unsafe CVector3* CVector3_Subtract(CVector3* self, CVector3* result, CVector3* Vector)
    {
        float* v = (float*)self;
        float* o = (float*)Vector;
        float* r = (float*)result;
        float z = v[2] - o[2];
        float y = v[1] - o[1];
        r[0] = v[0] - o[0];
        r[1] = y;
        r[2] = z;
        return result;
    }

    /// <summary>
    /// Squares and sums in float, then takes the root in double and narrows back; (3, 4, 0) returns
    /// 5. Very large components can overflow the float sum to infinity before it is widened.
    /// </summary>
    public static unsafe float CVector3_Magnitude(CVector3* self)
    {
        float* v = (float*)self;
        float z = v[2];
        float y = v[1];
        float x = v[0];
        return (float)Math.Sqrt((double)(x * x + y * y + z * z));
    }

    /// <summary>
    /// Scales self to unit length in place by multiplying with the reciprocal of the length: (0, 3,
    /// 4) has length 5 and factor 0.2, and becomes (0, 0.6, 0.8). A zero vector is left unchanged
    /// rather than divided by zero.
    /// </summary>
    public static unsafe void CVector3_Normalize(CVector3* self)
    {
        float* v = (float*)self;
        float z = v[2];
        float y = v[1];
        float x = v[0];
        float length = (float)Math.Sqrt((double)(x * x + y * y + z * z));
        if (length != 0f)
        {
            length = 1f / length;
            v[0] = v[0] * length;
            v[1] = length * v[1];
            v[2] = length * v[2];
        }
    }

    /// <summary>
    /// Multiplies every component of self by fScale into result. Y and Z are computed first, so
    /// result may be self. A scale of -1 gives the same values as CVector3_Negate.
    /// </summary>
    public static unsafe CVector3* CVector3_Scale(CVector3* self, CVector3* result, float fScale)
    {
        float* v = (float*)self;
        float* r = (float*)result;
        float z = v[2] * fScale;
        float y = v[1] * fScale;
        r[0] = v[0] * fScale;
        r[1] = y;
        r[2] = z;
        return result;
    }

    /// <summary>
    /// Stores self × Vector in result using the right-handed formula. Z and Y are computed before X
    /// is written, so result may alias an input. (1, 0, 0) × (0, 1, 0) gives (0, 0, 1), and
    /// swapping the operands flips the sign.
    /// </summary>
    public static unsafe CVector3* CVector3_CrossProduct(CVector3* self, CVector3* result, CVector3* Vector)
    {
        float* v = (float*)self;
        float* o = (float*)Vector;
        float* r = (float*)result;
        float z = v[0] * o[1] - v[1] * o[0];
        float y = v[2] * o[0] - o[2] * v[0];
        r[0] = v[1] * o[2] - v[2] * o[1];
        r[1] = y;
        r[2] = z;
        return result;
    }

    /// <summary>
    /// Same formula as CVector3_CrossProduct with Vector0 as the left operand, but the product
    /// lands in self, which may be Vector0 or Vector1.
    /// </summary>
    public static unsafe CVector3* CVector3_SetCrossProduct(CVector3* self, CVector3* Vector0, CVector3* Vector1)
    {
        float* a = (float*)Vector0;
        float* b = (float*)Vector1;
        float* r = (float*)self;
        float z = a[0] * b[1] - a[1] * b[0];
        float y = a[2] * b[0] - b[2] * a[0];
        r[0] = a[1] * b[2] - a[2] * b[1];
        r[1] = y;
        r[2] = z;
        return self;
    }

    /// <summary>
    /// Sets self to Vector times fScale; self may be Vector itself, which makes it an in-place
    /// scale.
    /// </summary>
    public static unsafe CVector3* CVector3_SetScaled(CVector3* self, CVector3* Vector, float fScale)
    {
        float* o = (float*)Vector;
        float* r = (float*)self;
        float z = o[2] * fScale;
        float y = o[1] * fScale;
        r[0] = o[0] * fScale;
        r[1] = y;
        r[2] = z;
        return self;
    }

    /// <summary>
    /// Sums the products from Z down to X. DotProduct below uses the same order, so both return
    /// bit-identical values for the same pair. (1, 2, 3)·(4, 5, 6) is 32.
    /// </summary>
    public static unsafe float CVector3_DotProduct(CVector3* self, CVector3* Vector)
    {
        float* v = (float*)self;
        float* o = (float*)Vector;
        return o[2] * v[2] + o[1] * v[1] + o[0] * v[0];
    }

    /// <summary>
    /// Free-function form of the dot product for callers without a self vector; swapping the
    /// operands does not change the result.
    /// </summary>
    public static unsafe float DotProduct(CVector3* Vector0, CVector3* Vector1)
    {
        float* a = (float*)Vector0;
        float* b = (float*)Vector1;
        return a[2] * b[2] + a[1] * b[1] + a[0] * b[0];
    }

    /// <summary>
    /// A box is six floats: the negative corner at 0 to 2 and the positive corner at 3 to 5.
    /// CFrustum_ContainsBox reads the corners from exactly these slots. The bounds are copied as
    /// given, without swapping when NegBound exceeds PosBound.
    /// </summary>
    [SpecialName]
    public static unsafe CBoundingBox* CBoundingBox_Construct(CBoundingBox* self, CVector3* NegBound, CVector3* PosBound)
    {
        float* box = (float*)self;
        float* negative = (float*)NegBound;
        float* positive = (float*)PosBound;
        box[0] = negative[0];
        box[1] = negative[1];
        box[2] = negative[2];
        box[3] = positive[0];
        box[4] = positive[1];
        box[5] = positive[2];
        return self;
    }

    /// <summary>
    /// A sphere is its center as three floats followed by the radius at index 3, which
    /// CFrustum_ContainsSphere negates into its rejection limit.
    /// </summary>
    [SpecialName]
    public static unsafe CBoundingSphere* CBoundingSphere_Construct(CBoundingSphere* self, CVector3* Origin, float Radius)
    {
        float* sphere = (float*)self;
        float* origin = (float*)Origin;
        sphere[0] = origin[0];
        sphere[1] = origin[1];
        sphere[2] = origin[2];
        sphere[3] = Radius;
        return self;
    }

    /// <summary>
    /// Zeroes the byte at 0 and the ints at 4, 8 and 12; bytes 1 to 3 are left as they were.
    /// </summary>
    [SpecialName]
    public static unsafe CTexture* CTexture_Construct(CTexture* self)
    {
        *(byte*)self = 0;
        *(int*)((byte*)self + 4) = 0;
        *(int*)((byte*)self + 8) = 0;
        *(int*)((byte*)self + 12) = 0;
        return self;
    }

    /// <summary>
    /// Widens to double, rounds up through the msvcrt ceil import and narrows back; 1.2 gives 2 and
    /// -1.2 gives -1.
    /// </summary>
    public static float ceilf(float _X)
    {
        return (float)ceil((double)_X);
    }

    /// <summary>
    /// Absolute value computed in double; the float-to-double-to-float round trip is exact, so the
    /// result equals the float's magnitude.
    /// </summary>
    public static float fabsf(float _X)
    {
        return (float)Math.Abs((double)_X);
    }

    /// <summary>
    /// Rounds toward negative infinity through the msvcrt floor import, so -1.2 gives -2.
    /// </summary>
    public static float floorf(float _X)
    {
        return (float)floor((double)_X);
    }

    /// <summary>
    /// Raises _X to _Y in double precision before narrowing; results too large for float become
    /// infinity on the cast.
    /// </summary>
    public static float powf(float _X, float _Y)
    {
        return (float)Math.Pow((double)_X, (double)_Y);
    }

    /// <summary>
    /// Square root in double; a negative input yields NaN rather than an exception.
    /// </summary>
    public static float sqrtf(float _X)
    {
        return (float)Math.Sqrt((double)_X);
    }

    /// <summary>
    /// These unsuffixed float overloads share names with the double imports declared with the
    /// native functions. The explicit double cast makes overload resolution pick the import, so the
    /// wrapper does not call itself.
    /// </summary>
    public static float ceil(float _X)
    {
        return (float)ceil((double)_X);
    }

    /// <summary>
    /// Same as fabsf under the unsuffixed name.
    /// </summary>
    public static float fabs(float _X)
    {
        return (float)Math.Abs((double)_X);
    }

    /// <summary>
    /// Same as floorf; the double cast again selects the floor import rather than this overload.
    /// </summary>
    public static float floor(float _X)
    {
        return (float)floor((double)_X);
    }

    /// <summary>
    /// Same as powf under the unsuffixed name.
    /// </summary>
    public static float pow(float _X, float _Y)
    {
        return (float)Math.Pow((double)_X, (double)_Y);
    }

    /// <summary>
    /// Same as sqrtf; negative input gives NaN.
    /// </summary>
    public static float sqrt(float _X)
    {
        return (float)Math.Sqrt((double)_X);
    }

    /// <summary>
    /// Angles are in radians, as System.Math expects, and the result is narrowed to float.
    /// </summary>
    public static float cosf(float _X)
    {
        return (float)Math.Cos((double)_X);
    }

    public static float sinf(float _X)
    {
        return (float)Math.Sin((double)_X);
    }

    /// <summary>
    /// Near odd multiples of π/2 the tangent grows very large; the value is returned as computed.
    /// </summary>
    public static float tanf(float _X)
    {
        return (float)Math.Tan((double)_X);
    }

    public static float cos(float _X)
    {
        return (float)Math.Cos((double)_X);
    }

    public static float sin(float _X)
    {
        return (float)Math.Sin((double)_X);
    }

    public static float tan(float _X)
    {
        return (float)Math.Tan((double)_X);
    }

    /// <summary>
    /// Fills the defaults: 32 color bits in byte 0, 24 depth bits in byte 1, a field of view of 90
    /// at offset 4, a near plane of 1 at 8, a far plane of 4096 at 12, and the int at 16 set to 5.
    /// The getters and setters below use the same offsets.
    /// </summary>
    [SpecialName]
    public static unsafe CConfig* CConfig_Construct(CConfig* self)
    {
        *(byte*)self = 32;
        *((byte*)self + 1) = 24;
        *(float*)((byte*)self + 4) = 90f;
        *(float*)((byte*)self + 8) = 1f;
        *(float*)((byte*)self + 12) = 4096f;
        *(int*)((byte*)self + 16) = 5;
        return self;
    }

    /// <summary>
    /// Each setter writes one field in place without range checks; the value is stored as passed.
    /// </summary>
    public static unsafe void CConfig_SetColorBits(CConfig* self, byte ucColorBits)
    {
        *(byte*)self = ucColorBits;
    }

    public static unsafe void CConfig_SetDepthBits(CConfig* self, byte ucDepthBits)
    {
        *((byte*)self + 1) = ucDepthBits;
    }

    /// <summary>
    /// Writes the float at offset 4 that CConfig_Construct sets to 90.
    /// </summary>
    public static unsafe void CConfig_SetFrustumFieldOfView(CConfig* self, float fFrustumFieldOfView)
    {
        *(float*)((byte*)self + 4) = fFrustumFieldOfView;
    }

    /// <summary>
    /// The near value at 8 and the far value at 12 are stored separately; nothing here keeps near
    /// below far.
    /// </summary>
    public static unsafe void CConfig_SetFrustumZNear(CConfig* self, float fFrustumZNear)
    {
        *(float*)((byte*)self + 8) = fFrustumZNear;
    }

    public static unsafe void CConfig_SetFrustumZFar(CConfig* self, float fFrustumZFar)
    {
        *(float*)((byte*)self + 12) = fFrustumZFar;
    }

    /// <summary>
    /// Getters return the raw stored values at the offsets used by the constructor.
    /// </summary>
    public static unsafe byte CConfig_GetColorBits(CConfig* self)
    {
        return *(byte*)self;
    }

    public static unsafe byte CConfig_GetDepthBits(CConfig* self)
    {
        return *((byte*)self + 1);
    }

    public static unsafe float CConfig_GetFrustumFieldOfView(CConfig* self)
    {
        return *(float*)((byte*)self + 4);
    }

    public static unsafe float CConfig_GetFrustumZNear(CConfig* self)
    {
        return *(float*)((byte*)self + 8);
    }

    public static unsafe float CConfig_GetFrustumZFar(CConfig* self)
    {
        return *(float*)((byte*)self + 12);
    }

    /// <summary>
    /// A log object holds its text pointer at offset 0 and a four-byte color at offset 8. The
    /// returned pointer is the object's own buffer, which CLogObject_Destruct frees, so it must not
    /// be used after the object is destroyed.
    /// </summary>
    public static unsafe sbyte* CLogObject_GetString(CLogObject* self)
    {
        return *(sbyte**)self;
    }

    /// <summary>
    /// Copies the color bytes at offsets 8 to 11 into result and returns result.
    /// </summary>
    public static unsafe CColor* CLogObject_GetColor(CLogObject* self, CColor* result)
    {
        byte* source = (byte*)self + 8;
        byte* target = (byte*)result;
        target[0] = source[0];
        target[1] = source[1];
        target[2] = source[2];
        target[3] = source[3];
        return result;
    }

    /// <summary>
    /// Frees only the text buffer; the object's own memory is released by CLogObject_ScalarDelete
    /// when asked.
    /// </summary>
    public static unsafe void CLogObject_Destruct(CLogObject* self)
    {
        DeleteArray(*(void**)self);
    }

    /// <summary>
    /// Runs the same cleanup as CLogObject_Destruct, then frees self with delete only if bit 0 of
    /// flags is set. self is returned in both cases, so after a call with bit 0 set the returned
    /// pointer must not be dereferenced.
    /// </summary>
    public static unsafe void* CLogObject_ScalarDelete(CLogObject* self, uint flags)
    {
        DeleteArray(*(void**)self);
        if ((flags & 1u) != 0u)
        {
            delete(self);
        }
        return self;
    }

    /// <summary>
    /// The mutex handle sits at offset 0 and the entry count at 24. The wait uses uint.MaxValue,
    /// which WaitForSingleObject treats as no timeout, and the count is read while the mutex is
    /// held. The result is only a snapshot that another thread can change once the mutex is
    /// released.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public static unsafe bool CLog_IsEmpty(CLog* self)
    {
        WaitForSingleObject(*(void**)self, uint.MaxValue);
        bool empty = *(int*)((byte*)self + 24) == 0;
        ReleaseMutex(*(void**)self);
        return empty;
    }

    /// <summary>
    /// File mapping and volatile access are single bytes at 88 and 89. Any nonzero byte reads as
    /// true, and the setters store one byte through a bool pointer.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public static unsafe bool CResourceLocator_GetFileMapping(CResourceLocator* self)
    {
        return *((byte*)self + 88) != 0;
    }

    public static unsafe void CResourceLocator_SetFileMapping(CResourceLocator* self, [MarshalAs(UnmanagedType.U1)] bool bFileMapping)
    {
        *(bool*)((byte*)self + 88) = bFileMapping;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public static unsafe bool CResourceLocator_GetVolatileAccess(CResourceLocator* self)
    {
        return *((byte*)self + 89) != 0;
    }

    public static unsafe void CResourceLocator_SetVolatileAccess(CResourceLocator* self, [MarshalAs(UnmanagedType.U1)] bool bVolatileAccess)
    {
        *(bool*)((byte*)self + 89) = bVolatileAccess;
    }

    /// <summary>
    /// Hands the string slot at offset 8 to CResourceLocator_SetString, which does the replacement;
    /// the user path uses the slot at 16 the same way.
    /// </summary>
    public static unsafe void CResourceLocator_SetMOD(CResourceLocator* self, sbyte* cMOD)
    {
        CResourceLocator_SetString(self, (sbyte**)((byte*)self + 8), cMOD);
    }

    public static unsafe void CResourceLocator_SetUserPath(CResourceLocator* self, sbyte* cUserPath)
    {
        CResourceLocator_SetString(self, (sbyte**)((byte*)self + 16), cUserPath);
    }

    /// <summary>
    /// Vectors hold begin, end and capacity pointers after an 8-byte header. The count is (end -
    /// begin) / 8 for pointer elements. A null begin means the vector was never allocated, and this
    /// reads as 0.
    /// </summary>
    public static unsafe uint CResourceLocator_GetPathCount(CResourceLocator* self)
    {
        long* vector = (long*)((byte*)self + 24);
        return vector[1] == 0 ? 0u : (uint)((vector[2] - vector[1]) >> 3);
    }

    /// <summary>
    /// Same count rule as the path vector, but for the vector that starts at offset 56; begin and
    /// end 24 bytes apart give 3 packages.
    /// </summary>
    public static unsafe uint CResourceLocator_GetPackageCount(CResourceLocator* self)
    {
        long* vector = (long*)((byte*)self + 56);
        return vector[1] == 0 ? 0u : (uint)((vector[2] - vector[1]) >> 3);
    }

    /// <summary>
    /// Zeroes begin, end and capacity at 8, 16 and 24 and leaves the header at 0 untouched; with
    /// begin null, CStringList_GetCount returns 0.
    /// </summary>
    [SpecialName]
    public static unsafe CStringList* CStringList_Construct(CStringList* self)
    {
        *(long*)((byte*)self + 8) = 0;
        *(long*)((byte*)self + 16) = 0;
        *(long*)((byte*)self + 24) = 0;
        return self;
    }

    /// <summary>
    /// Treats self as the vector itself, so begin is at 8 and end at 16; 40 bytes between them give
    /// 5.
    /// </summary>
    public static unsafe uint CStringList_GetCount(CStringList* self)
    {
        long* list = (long*)self;
        return list[1] == 0 ? 0u : (uint)((list[2] - list[1]) >> 3);
    }

    /// <summary>
    /// Destructs the list, then frees its memory only when bit 0 of flags is set; self is returned
    /// either way.
    /// </summary>
    public static unsafe void* CStringList_ScalarDelete(CStringList* self, uint flags)
    {
        CStringList_Destruct(self);
        if ((flags & 1u) != 0u)
        {
            delete(self);
        }
        return self;
    }

    /// <summary>
    /// A pair is four pointers: key at 0, value at 8, previous at 16 and next at 24. Zeroing all
    /// four gives an unlinked pair with no strings.
    /// </summary>
    [SpecialName]
    public static unsafe CBSP.CBSPEntityPair* CBSPEntityPair_Construct(CBSP.CBSPEntityPair* self)
    {
        *(long*)self = 0;
        *(long*)((byte*)self + 8) = 0;
        *(long*)((byte*)self + 16) = 0;
        *(long*)((byte*)self + 24) = 0;
        return self;
    }

    /// <summary>
    /// Frees the key and value buffers but leaves the previous and next links untouched, so
    /// removing the pair from its list is left to the caller.
    /// </summary>
    public static unsafe void CBSPEntityPair_Destruct(CBSP.CBSPEntityPair* self)
    {
        DeleteArray(*(void**)self);
        DeleteArray(*(void**)((byte*)self + 8));
    }

    /// <summary>
    /// Returns the stored key buffer itself, which stays valid until the pair is destructed.
    /// </summary>
    public static unsafe sbyte* CBSPEntityPair_GetKey(CBSP.CBSPEntityPair* self)
    {
        return *(sbyte**)self;
    }

    /// <summary>
    /// Returns the stored value buffer; like the key, it is owned by the pair.
    /// </summary>
    public static unsafe sbyte* CBSPEntityPair_GetValue(CBSP.CBSPEntityPair* self)
    {
        return *(sbyte**)((byte*)self + 8);
    }

    /// <summary>
    /// The next link is the last pointer, at offset 24, after the previous link at 16.
    /// CBSPEntity_GetValue and CBSPEntity_Destruct follow this link to walk a list.
    /// </summary>
    public static unsafe CBSP.CBSPEntityPair* CBSPEntityPair_GetNext(CBSP.CBSPEntityPair* self)
    {
        return *(CBSP.CBSPEntityPair**)((byte*)self + 24);
    }

    /// <summary>
    /// Only this pair's link changes; Next's previous link is not updated.
    /// </summary>
    public static unsafe void CBSPEntityPair_SetNext(CBSP.CBSPEntityPair* self, CBSP.CBSPEntityPair* Next)
    {
        *(CBSP.CBSPEntityPair**)((byte*)self + 24) = Next;
    }

    /// <summary>
    /// Reads the previous link at offset 16.
    /// </summary>
    public static unsafe CBSP.CBSPEntityPair* CBSPEntityPair_GetPrevious(CBSP.CBSPEntityPair* self)
    {
        return *(CBSP.CBSPEntityPair**)((byte*)self + 16);
    }

    public static unsafe void CBSPEntityPair_SetPrevious(CBSP.CBSPEntityPair* self, CBSP.CBSPEntityPair* Previous)
    {
        *(CBSP.CBSPEntityPair**)((byte*)self + 16) = Previous;
    }

    /// <summary>
    /// Frees key and value as CBSPEntityPair_Destruct does, then frees the pair itself only when
    /// bit 0 of flags is set.
    /// </summary>
    public static unsafe void* CBSPEntityPair_ScalarDelete(CBSP.CBSPEntityPair* self, uint flags)
    {
        DeleteArray(*(void**)self);
        DeleteArray(*(void**)((byte*)self + 8));
        if ((flags & 1u) != 0u)
        {
            delete(self);
        }
        return self;
    }

    /// <summary>
    /// Sets the int at 0 to -1 and zeroes the float triples at 4 to 12 and 16 to 24, the byte at
    /// 28, the ints at 32 and 48 and the pair-list head at 40. Bytes 36 to 39 are filled with 255.
    /// A null head means the entity starts with no key/value pairs.
    /// </summary>
    [SpecialName]
    public static unsafe CBSP.CBSPEntity* CBSPEntity_Construct(CBSP.CBSPEntity* self)
    {
        byte* entity = (byte*)self;
        *(int*)entity = -1;
        entity[28] = 0;
        *(int*)(entity + 32) = 0;
        *(long*)(entity + 40) = 0;
        *(int*)(entity + 48) = 0;
        *(float*)(entity + 12) = 0f;
        *(float*)(entity + 8) = 0f;
        *(float*)(entity + 4) = 0f;
        *(float*)(entity + 24) = 0f;
        *(float*)(entity + 20) = 0f;
        *(float*)(entity + 16) = 0f;
        entity[39] = 255;
        entity[38] = 255;
        entity[37] = 255;
        entity[36] = 255;
        return self;
    }

    /// <summary>
    /// Walks the pair list from the head at 40 and frees each key, value and node. The next link is
    /// read before the node is freed, because it lives inside the freed memory.
    /// </summary>
    public static unsafe void CBSPEntity_Destruct(CBSP.CBSPEntity* self)
    {
        CBSP.CBSPEntityPair* pair = *(CBSP.CBSPEntityPair**)((byte*)self + 40);
        while (pair != null)
        {
            CBSP.CBSPEntityPair* next = *(CBSP.CBSPEntityPair**)((byte*)pair + 24);
            DeleteArray(*(void**)pair);
            DeleteArray(*(void**)((byte*)pair + 8));
            delete(pair);
            pair = next;
        }
    }

    /// <summary>
    /// Returns the first pair, or null when the entity has no pairs; CBSPEntityPair_GetNext
    /// continues from there.
    /// </summary>
    public static unsafe CBSP.CBSPEntityPair* CBSPEntity_GetHead(CBSP.CBSPEntity* self)
    {
        return *(CBSP.CBSPEntityPair**)((byte*)self + 40);
    }

    /// <summary>
    /// Scans pairs from the head and compares keys with stricmp, so case is ignored and "Origin"
    /// matches "origin". When a key appears twice the first match wins. Null comes back when no key
    /// matches or the list is empty. The value returned is the pair's own buffer, not a copy.
    /// </summary>
    public static unsafe sbyte* CBSPEntity_GetValue(CBSP.CBSPEntity* self, sbyte* cKey)
    {
        CBSP.CBSPEntityPair* pair = *(CBSP.CBSPEntityPair**)((byte*)self + 40);
        while (pair != null)
        {
            if (stricmp(cKey, *(sbyte**)pair) == 0)
            {
                return *(sbyte**)((byte*)pair + 8);
            }
            pair = *(CBSP.CBSPEntityPair**)((byte*)pair + 24);
        }
        return null;
    }

    /// <summary>
    /// Frees all pairs through CBSPEntity_Destruct, then frees the entity only when bit 0 of flags
    /// is set.
    /// </summary>
    public static unsafe void* CBSPEntity_ScalarDelete(CBSP.CBSPEntity* self, uint flags)
    {
        CBSPEntity_Destruct(self);
        if ((flags & 1u) != 0u)
        {
            delete(self);
        }
        return self;
    }

    /// <summary>
    /// Zeroes the int at 0 and the pointer at 8; the destructor frees that pointer with
    /// DeleteArray.
    /// </summary>
    [SpecialName]
    public static unsafe CBSP.CBSPVISLeaf* CBSPVISLeaf_Construct(CBSP.CBSPVISLeaf* self)
    {
        *(int*)self = 0;
        *(long*)((byte*)self + 8) = 0;
        return self;
    }

    public static unsafe void CBSPVISLeaf_Destruct(CBSP.CBSPVISLeaf* self)
    {
        DeleteArray(*(void**)((byte*)self + 8));
    }

    /// <summary>
    /// Zeroes the ints at 0 to 12, sets the ints at 16 and 20 to -1, sets byte 24 to 1 and bytes 25
    /// and 26 to 0, and zeroes the floats at 28 to 36. Bytes 40 to 42 get rand() % 255, so each
    /// lies in 0 to 254, and byte 43 is 255.
    /// </summary>
    [SpecialName]
    public static unsafe CBSP.CBSPFace* CBSPFace_Construct(CBSP.CBSPFace* self)
    {
        byte* face = (byte*)self;
        *(int*)face = 0;
        *(int*)(face + 4) = 0;
        *(int*)(face + 8) = 0;
        *(int*)(face + 12) = 0;
        *(int*)(face + 16) = -1;
        *(int*)(face + 20) = -1;
        face[24] = 1;
        face[25] = 0;
        face[26] = 0;
        // rand gives the same sequence on every run unless srand has seeded it differently.
        face[40] = (byte)(rand() % 255);
        face[41] = (byte)(rand() % 255);
        face[42] = (byte)(rand() % 255);
        face[43] = 255;
        *(float*)(face + 36) = 0f;
        *(float*)(face + 32) = 0f;
        *(float*)(face + 28) = 0f;
        return self;
    }

    /// <summary>
    /// Does nothing, since the face holds no buffers of its own here.
    /// </summary>
    public static unsafe void CBSPFace_Destruct(CBSP.CBSPFace* self)
    {
    }

    /// <summary>
    /// The CBSP render switches are single bytes from 32 to 43 and read as true when nonzero; each
    /// setter writes one byte through a bool pointer.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public static unsafe bool CBSP_GetRenderTextures(CBSP* self)
    {
        return *((byte*)self + 32) != 0;
    }

    public static unsafe void CBSP_SetRenderTextures(CBSP* self, [MarshalAs(UnmanagedType.U1)] bool bRenderTextures)
    {
        *(bool*)((byte*)self + 32) = bRenderTextures;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public static unsafe bool CBSP_GetRenderLightmaps(CBSP* self)
    {
        return *((byte*)self + 33) != 0;
    }

    public static unsafe void CBSP_SetRenderLightmaps(CBSP* self, [MarshalAs(UnmanagedType.U1)] bool bRenderLightmaps)
    {
        *(bool*)((byte*)self + 33) = bRenderLightmaps;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public static unsafe bool CBSP_GetRenderEntities(CBSP* self)
    {
        return *((byte*)self + 34) != 0;
    }

    public static unsafe void CBSP_SetRenderEntities(CBSP* self, [MarshalAs(UnmanagedType.U1)] bool bRenderEntities)
    {
        *(bool*)((byte*)self + 34) = bRenderEntities;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public static unsafe bool CBSP_GetRenderSpecialEntities(CBSP* self)
    {
        return *((byte*)self + 35) != 0;
    }

    public static unsafe void CBSP_SetRenderSpecialEntities(CBSP* self, [MarshalAs(UnmanagedType.U1)] bool bRenderSpecialEntities)
    {
        *(bool*)((byte*)self + 35) = bRenderSpecialEntities;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public static unsafe bool CBSP_GetEnableTransparent(CBSP* self)
    {
        return *((byte*)self + 36) != 0;
    }

    public static unsafe void CBSP_SetEnableTransparent(CBSP* self, [MarshalAs(UnmanagedType.U1)] bool bEnableTransparent)
    {
        *(bool*)((byte*)self + 36) = bEnableTransparent;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public static unsafe bool CBSP_GetSortTransparent(CBSP* self)
    {
        return *((byte*)self + 37) != 0;
    }

    public static unsafe void CBSP_SetSortTransparent(CBSP* self, [MarshalAs(UnmanagedType.U1)] bool bSortTransparent)
    {
        *(bool*)((byte*)self + 37) = bSortTransparent;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public static unsafe bool CBSP_GetRenderSpecial(CBSP* self)
    {
        return *((byte*)self + 38) != 0;
    }

    public static unsafe void CBSP_SetRenderSpecial(CBSP* self, [MarshalAs(UnmanagedType.U1)] bool bRenderSpecial)
    {
        *(bool*)((byte*)self + 38) = bRenderSpecial;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public static unsafe bool CBSP_GetRenderEdges(CBSP* self)
    {
        return *((byte*)self + 39) != 0;
    }

    public static unsafe void CBSP_SetRenderEdges(CBSP* self, [MarshalAs(UnmanagedType.U1)] bool bRenderEdges)
    {
        *(bool*)((byte*)self + 39) = bRenderEdges;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public static unsafe bool CBSP_GetClipEdges(CBSP* self)
    {
        return *((byte*)self + 40) != 0;
    }

    public static unsafe void CBSP_SetClipEdges(CBSP* self, [MarshalAs(UnmanagedType.U1)] bool bClipEdges)
    {
        *(bool*)((byte*)self + 40) = bClipEdges;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public static unsafe bool CBSP_GetCullBackface(CBSP* self)
    {
        return *((byte*)self + 41) != 0;
    }

    public static unsafe void CBSP_SetCullBackface(CBSP* self, [MarshalAs(UnmanagedType.U1)] bool bCullBackface)
    {
        *(bool*)((byte*)self + 41) = bCullBackface;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public static unsafe bool CBSP_GetCullFrustum(CBSP* self)
    {
        return *((byte*)self + 42) != 0;
    }

    public static unsafe void CBSP_SetCullFrustum(CBSP* self, [MarshalAs(UnmanagedType.U1)] bool bCullFrustum)
    {
        *(bool*)((byte*)self + 42) = bCullFrustum;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public static unsafe bool CBSP_GetCullVIS(CBSP* self)
    {
        return *((byte*)self + 43) != 0;
    }

    public static unsafe void CBSP_SetCullVIS(CBSP* self, [MarshalAs(UnmanagedType.U1)] bool bCullVIS)
    {
        *(bool*)((byte*)self + 43) = bCullVIS;
    }

    /// <summary>
    /// Gamma is a float at 44, right after the last switch byte; it is stored and returned without
    /// clamping.
    /// </summary>
    public static unsafe float CBSP_GetGammaCorrection(CBSP* self)
    {
        return *(float*)((byte*)self + 44);
    }

    public static unsafe void CBSP_SetGammaCorrection(CBSP* self, float fGammaCorrection)
    {
        *(float*)((byte*)self + 44) = fGammaCorrection;
    }

    /// <summary>
    /// Returns the list pointer stored at 240 as is.
    /// </summary>
    public static unsafe CStringList* CBSP_GetWADList(CBSP* self)
    {
        return *(CStringList**)((byte*)self + 240);
    }

    /// <summary>
    /// The selected entity is a plain pointer at 248. CBSP_SetSelectedEntity overwrites it without
    /// freeing or checking the old one, and null is a valid value.
    /// </summary>
    public static unsafe CBSP.CBSPEntity* CBSP_GetSelectedEntity(CBSP* self)
    {
        return *(CBSP.CBSPEntity**)((byte*)self + 248);
    }

    public static unsafe void CBSP_SetSelectedEntity(CBSP* self, CBSP.CBSPEntity* BSPEntity)
    {
        *(CBSP.CBSPEntity**)((byte*)self + 248) = BSPEntity;
    }

    /// <summary>
    /// Stores the entity through CBSP_SetEntity before calling CBSP_RebuildEntities, so the rebuild
    /// sees the new values; reversing the calls would rebuild from the old ones.
    /// </summary>
    public static unsafe void CBSP_ApplyEntity(CBSP* self, CBSP.CBSPEntity* BSPEntity)
    {
        CBSP_SetEntity(self, BSPEntity);
        CBSP_RebuildEntities(self);
    }

    /// <summary>
    /// Copies the node pointer at 224 into result, the same form EntityList_End gives for a list: a
    /// node pointer wrapped as an iterator.
    /// </summary>
    public static unsafe std.entity_list.iterator* CBSP_GetEntitiesEnd(CBSP* self, std.entity_list.iterator* result)
    {
        *(void**)result = *(void**)((byte*)self + 224);
        return result;
    }

    /// <summary>
    /// Byte 0 holds the initialised flag and byte 1 the loaded flag.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public static unsafe bool CBSP_GetInitialised(CBSP* self)
    {
        return *(byte*)self != 0;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public static unsafe bool CBSP_GetLoaded(CBSP* self)
    {
        return *((byte*)self + 1) != 0;
    }

    /// <summary>
    /// Skips spaces, tabs, newlines and carriage returns and returns a pointer to the first cToken.
    /// With bSkipTokens false, any other character before the token gives null; with true, such
    /// characters are skipped too. The token test runs first, so a whitespace token is still found.
    /// For "  {" and '{' the result points at '{'; for "a{" it is null unless bSkipTokens is true.
    /// Reaching the terminator always gives null.
    /// </summary>
    public static unsafe sbyte* CBSP_FindToken(CBSP* self, sbyte* lpString, sbyte cToken, [MarshalAs(UnmanagedType.U1)] bool bSkipTokens)
    {
        sbyte character = *lpString;
        while (character != 0)
        {
            if (character == cToken)
            {
                return lpString;
            }
            bool whitespace = character == ' ' || character == '\t' || character == '\n' || character == '\r';
            if (!whitespace && !bSkipTokens)
            {
                return null;
            }
            lpString++;
            character = *lpString;
        }
        return null;
    }

    /// <summary>
    /// Writes eight corners of three ints each. Bits 0, 1 and 2 of the corner index choose Max over
    /// Min for X, Y and Z: corner 0 is all Min, corner 7 all Max, and corner 5 (binary 101) is
    /// (Max.x, Min.y, Max.z).
    /// </summary>
    public static unsafe void CBSP_GetBoundingBoxCorners(CBSP* self, BoundingBoxCorners* BB, int* Min, int* Max)
    {
        int* corners = (int*)BB;
        for (int i = 0; i < 8; i++)
        {
            corners[i * 3] = ((i & 1) != 0 ? Max : Min)[0];
            corners[i * 3 + 1] = ((i & 2) != 0 ? Max : Min)[1];
            corners[i * 3 + 2] = ((i & 4) != 0 ? Max : Min)[2];
        }
    }

    /// <summary>
    /// Compares the float at the start of each element so larger values sort first: 10 against 3
    /// returns -1, putting 10 ahead. Equal values, and any pair involving NaN, return 0.
    /// </summary>
    public static unsafe int CompareDistanceDescending(void* Arg1, void* Arg2)
    {
        int result;
        if (*(float*)Arg1 < *(float*)Arg2)
        {
            result = 1;
        }
        else if (*(float*)Arg1 > *(float*)Arg2)
        {
            result = -1;
        }
        else
        {
            result = 0;
        }
        return result;
    }

    /// <summary>
    /// Draws the twelve edges of the box: a loop around the Min Z face, a loop around the Max Z
    /// face, then four segments joining matching corners. Needs a current GL context and must be
    /// called outside any other glBegin/glEnd pair.
    /// </summary>
    public static unsafe void CBSP_RenderBoundingBox(CBSP* self, CVector3* Min, CVector3* Max)
    {
        float* min = (float*)Min;
        float* max = (float*)Max;
        glBegin(GL_LINE_LOOP);
        glVertex3f(min[0], min[1], min[2]);
        glVertex3f(max[0], min[1], min[2]);
        glVertex3f(max[0], max[1], min[2]);
        glVertex3f(min[0], max[1], min[2]);
        glEnd();
        glBegin(GL_LINE_LOOP);
        glVertex3f(min[0], min[1], max[2]);
        glVertex3f(max[0], min[1], max[2]);
        glVertex3f(max[0], max[1], max[2]);
        glVertex3f(min[0], max[1], max[2]);
        glEnd();
        glBegin(GL_LINES);
        glVertex3f(min[0], min[1], min[2]);
        glVertex3f(min[0], min[1], max[2]);
        glVertex3f(max[0], min[1], min[2]);
        glVertex3f(max[0], min[1], max[2]);
        glVertex3f(max[0], max[1], min[2]);
        glVertex3f(max[0], max[1], max[2]);
        glVertex3f(min[0], max[1], min[2]);
        glVertex3f(min[0], max[1], max[2]);
        glEnd();
    }

    /// <summary>
    /// The face count at 60 and the leaf count at 64 are stored as ints and returned as uint.
    /// </summary>
    public static unsafe uint CBSP_GetFaceCount(CBSP* self)
    {
        return (uint)*(int*)((byte*)self + 60);
    }

    public static unsafe uint CBSP_GetLeafCount(CBSP* self)
    {
        return (uint)*(int*)((byte*)self + 64);
    }

    /// <summary>
    /// Copies the three floats at offset 48 into result and returns result.
    /// </summary>
    public static unsafe CVector3* CBSP_GetStartPosition(CBSP* self, CVector3* result)
    {
        float* source = (float*)((byte*)self + 48);
        float* target = (float*)result;
        target[0] = source[0];
        target[1] = source[1];
        target[2] = source[2];
        return result;
    }

    /// <summary>
    /// Runs CBSP_Destruct, then frees self only when bit 0 of flags is set.
    /// </summary>
    public static unsafe void* CBSP_ScalarDelete(CBSP* self, uint flags)
    {
        CBSP_Destruct(self);
        if ((flags & 1u) != 0u)
        {
            delete(self);
        }
        return self;
    }
}
