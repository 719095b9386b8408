/*
 * Declares an empty lighting-effect type with no members.
 */
using NLog;

namespace Galbetor.Module.KG839U.Protocol
{
    public class LightingEffect
    {
    }
}
