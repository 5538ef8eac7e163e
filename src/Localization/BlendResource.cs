/*
 * Declares an empty class with no members, usable only as a type marker.
 */
namespace Zalvotia.Ics.Blend.Localization;

public class BlendResource;
