/*
 * Names the falloff curve shapes: constants, linear, inverse, polynomial, sine and inverse-squared
 * curves, mostly in In, Out and Negative variants.
 */
using Tuna;


public enum AIFallOffs
{
	Zero,
    One,
    Two,
	Four,
	InLinear,
	OutLinear,
	NegativeInLinear,
	NegativeOutLinear,
	InInverse,
	OutInverse,
	NegativeInInverse,
	NegativeOutInverse,
	FixedInverse,
    InQuad,
    OutQuad,
    NegativeInQuad,
    NegativeOutQuad,
    InCubic,
    OutCubic,
    InQuart,
    OutQuart,
    InQuint,
    OutQuint,
    InSine180,
    OutSine180,
    MidSine,
    InSine90,
    OutSine90,
    InInverseSquared,
    OutInverseSquared
}
