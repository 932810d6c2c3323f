/*
 * Computes an approximate sky colour and transmittance along a view ray, plus a sun disc mask,
 * using ComputeSharp HLSL intrinsics so the code can run inside compute shaders. GetAtmosphere
 * places the planet centre straight below the origin so the ground is the plane y = 0 near it. It
 * clips the ray against the ground and the atmosphere shell with SphereIntersection, then derives
 * path densities and a sun transmittance. Rayleigh and Mie terms are weighted by their phase
 * functions. No state is shared between calls.
 */
using ComputeSharp;

namespace DivisionEngine.Rendering.ShaderUtilities
{
    /// <summary>
    /// Atmosphere and scattering utility functions.
    /// </summary>
    public static class AtmosphereMath
    {
        public const float DEFAULT_PLANET_RADIUS = 6371000f;
        public const float DEFAULT_ATMOSPHERE_HEIGHT = 100000f;

        /// <summary>
        /// Ceilings for the saturating curves in GetRayleighMie; RAYLEIGH_MAX_LUM also scales the
        /// ground distance in GetAtmosphere.
        /// </summary>
        private const float RAYLEIGH_MAX_LUM = 2.5f;
        private const float MIE_MAX_LUM = 0.5f;

        /// <summary>
        /// Tuning multipliers, each applied at one point in GetAtmosphere or GetLightTransmittance.
        /// </summary>
        private const float M_EXPOSURE_MUL = 0.23f;
        private const float M_FAKE_MS = 0.3f;
        private const float M_AERIAL = 2.5f;
        private const float M_TRANSMITTANCE = 0.25f;
        private const float M_LIGHT_TRANSMITTANCE = 1e6f;
        private const float M_DENSITY_HEIGHT_MOD = 1e-12f;
        private const float M_DENSITY_CAM_MOD = 10f;
        private const float M_OZONE = 1.5f;
        private const float M_LIGHT_OZONE = 5f;

        private static float Sq(float x) => x * x;
        private static float Pow4(float x) => Sq(x) * Sq(x);
        private static float Pow8(float x) => Pow4(x) * Pow4(x);

        /// <summary>
        /// Returns near and far hit distances along rayDir, or (-1, -1) on a miss; rayDir must be
        /// unit length because the quadratic's leading term is taken as 1. X is negative when the
        /// start is inside the sphere. Example: centre origin, radius 2, start (0,-5,0), dir
        /// (0,1,0) gives pDotV -5, c 21, d 4, result (3, 7).
        /// </summary>
        public static Float2 SphereIntersection(Float3 rayStart, Float3 rayDir, Float3 sphereCenter, float sphereRadius)
        {
            Float3 localStart = rayStart - sphereCenter;
            float pDotV = Hlsl.Dot(localStart, rayDir);
            float c = Hlsl.Dot(localStart, localStart) - sphereRadius * sphereRadius;
            float d = pDotV * pDotV - c;

            if (d < 0.0f)
                return new Float2(-1.0f, -1.0f);

            d = Hlsl.Sqrt(d);
            return new Float2(-pDotV - d, -pDotV + d);
        }

        private static float PhaseR(float costh)
        {
            return (1f + costh * costh) * 0.06f;
        }

        /// <summary>
        /// Schlick-style phase: k is fitted from the anisotropy g, and g is capped before use.
        /// </summary>
        private static float PhaseM(float costh, float g)
        {
            g = Hlsl.Min(g, 0.9381f);
            float k = 1.55f * g - 0.55f * g * g * g;
            float kcosth = 1f - k * costh;
            return (1f - k * k) / (12.57f * kcosth * kcosth);
        }

        private static Float3 GetLightTransmittance(
            Float3 lightDir,
            float multiplier,
            float ozoneMultiplier,
            float density,
            Float3 rayleighCoeff,
            Float3 mieCoeff,
            Float3 ozoneCoeff)
        {
            // Approximates optical depth from the light's height alone, so a low sun yields a
            // longer path: Y = 1 gives about 0.0047, Y = 0 about 0.19.
            float optDepth = Hlsl.Exp(-Hlsl.Saturate(lightDir.Y + 0.05f) * 40.0f)
                           + Hlsl.Exp(-Hlsl.Saturate(lightDir.Y + 0.5f) * 5.0f) * 0.4f
                           + Sq(Hlsl.Saturate(1f - lightDir.Y)) * 0.02f
                           + 0.002f;

            return Hlsl.Exp(-(rayleighCoeff + mieCoeff + ozoneCoeff * ozoneMultiplier) * optDepth * density * multiplier * M_LIGHT_TRANSMITTANCE);
        }

        private static void GetRayleighMie(float opticalDepth, float densityR, float densityM, Float3 rayleighCoeff, Float3 mieCoeff,
            out Float3 rayleigh, out Float3 mie)
        {
            // Saturating form: for small depth the result is about depth × density × coeff, and it
            // never exceeds the ceiling.
            rayleigh = (Float3.One - Hlsl.Exp(-opticalDepth * densityR * rayleighCoeff / RAYLEIGH_MAX_LUM)) * RAYLEIGH_MAX_LUM;
            mie = (Float3.One - Hlsl.Exp(-opticalDepth * densityM * mieCoeff / MIE_MAX_LUM)) * MIE_MAX_LUM;
        }

        public static Float3 GetAtmosphere(
            Float3 rayStart,
            Float3 rayDir,
            float rayLength,
            Float3 lightDir,
            Float3 lightColor,
            float planetRadius,
            float atmosphereHeight,
            float density,
            float mieAnisotropy,
            float aerialPerspectiveScale,
            out Float4 transmittance)
        {
            Float3 rayleighCoeff = new Float3(5.802e-6f, 13.558e-6f, 33.100e-6f);
            Float3 mieCoeff = new Float3(3.996e-6f, 3.996e-6f, 3.996e-6f);
            Float3 ozoneCoeff = new Float3(0.650e-6f, 1.881e-6f, 0.085e-6f);

            // Clamping the height to at least 1 keeps the camera above the ground plane.
            Float3 cameraPos = new Float3(rayStart.X, Hlsl.Max(rayStart.Y, 1f), rayStart.Z);

            Float3 planetCenter = new Float3(0, -planetRadius, 0);
            Float2 intersectionClose = SphereIntersection(cameraPos, rayDir, planetCenter, planetRadius);
            Float2 intersectionFar = SphereIntersection(cameraPos, rayDir, planetCenter, planetRadius + atmosphereHeight);

            float height = cameraPos.Y / atmosphereHeight;

            float clampedRayLength = intersectionFar.Y;

            // A negative far hit means the atmosphere lies wholly behind the ray, so the result is
            // clear transmittance and no colour.
            if (clampedRayLength < 0)
            {
                transmittance = new Float4(1, 1, 1, 1);
                return Float3.Zero;
            }

            // Subtracting a positive entry distance leaves only the length inside the shell; from
            // inside, X is negative and nothing is removed.
            clampedRayLength -= Hlsl.Max(0f, intersectionFar.X);

            // Uses the ground hit when it lies ahead, then caps by the caller's rayLength.
            float groundDist = intersectionClose.X > 0f ? Hlsl.Min(intersectionClose.X, clampedRayLength) : clampedRayLength;
            groundDist = Hlsl.Min(rayLength, groundDist);

            groundDist = Hlsl.Min(groundDist * RAYLEIGH_MAX_LUM * aerialPerspectiveScale, clampedRayLength);

            // Maps path length into [0.5, 1): a 100000 path gives 1 − 1/2.01 ≈ 0.5025. The power
            // then lowers it as the camera rises.
            float densityCoeff = 1f - (1f / (2f + Sq(clampedRayLength) * M_DENSITY_HEIGHT_MOD));
            densityCoeff = Hlsl.Pow(densityCoeff, 1f + height * M_DENSITY_CAM_MOD);
            float densityRCoeff = Sq(densityCoeff);
            float densityR = densityRCoeff * density;
            // Mie density uses densityCoeff to the fifth power, Rayleigh to the square, so Mie
            // fades faster on short paths.
            float densityM = Sq(densityRCoeff) * densityCoeff * density;

            float sundotup = lightDir.Y;
            // Raises the sun height slightly near and below the horizon: Y = 0 becomes 0.014, Y =
            // −0.5 becomes −0.396.
            sundotup += Hlsl.Saturate(-lightDir.Y + 0.02f) * Hlsl.Saturate(lightDir.Y + 0.7f);
            sundotup = Hlsl.Clamp(sundotup, -1f, 1f);

            Float3 smoothedLightDir = new Float3(lightDir.X, sundotup, lightDir.Z);

            Float3 lT = lightColor * GetLightTransmittance(smoothedLightDir, densityCoeff, M_LIGHT_OZONE, density, rayleighCoeff, mieCoeff, ozoneCoeff);

            Float3 r, m;
            GetRayleighMie(groundDist, densityR, densityM, rayleighCoeff, mieCoeff, out r, out m);

            // The (1 − height)^4 factor thins extinction as the camera climbs toward the
            // atmosphere top.
            Float3 odStep = (rayleighCoeff * densityR + (mieCoeff * densityM) + (ozoneCoeff * densityR * M_OZONE)) * (Pow4(1f - height)) * M_TRANSMITTANCE;

            float costh = Hlsl.Dot(rayDir, lightDir);
            float phaseR = PhaseR(costh);
            float phaseM = PhaseM(costh, mieAnisotropy);

            Float3 aerialPerspective = (phaseR + (phaseR * M_FAKE_MS)) * lT;
            Float3 skyColor = ((phaseM + phaseR * M_FAKE_MS) * lT * new Float3(0.95f, 0.85f, 0.75f)) * m + (aerialPerspective * r);

            Float3 exponent = -(groundDist + Pow8(groundDist * 4.5e-6f)) * odStep;

            Float3 transVal = Hlsl.Exp(exponent);
            // Alpha is 0 when the ray hits the ground ahead and 1 for open sky.
            float alpha = intersectionClose.X > 0f ? 0f : 1f;

            transmittance = new Float4(transVal, alpha);
            return skyColor * M_EXPOSURE_MUL;
        }
        public static Float3 GetSunDisc(Float3 rayDir, Float3 lightDir, float sunDiscSize)
        {
            // The disc's angular radius scales linearly with sunDiscSize. SmoothStep runs from its
            // cosine up to 1, and the square root widens the bright core.
            float angle = 0.00436f * sunDiscSize;

            float cosTheta = Hlsl.Cos(angle);
            float cosViewSun = Hlsl.Dot(rayDir, lightDir);
            float intensity = Hlsl.Sqrt(Hlsl.SmoothStep(cosTheta, 1.0f, cosViewSun));

            return new Float3(intensity, intensity, intensity);
        }
    }
}
