/*
 * Empty lighting-effect class with only a default constructor.
 */
using System.Reflection;

namespace Galbetor.Module.KG839US.Protocol
{
    public class LightingEffect
    {
        public LightingEffect()
        {
        }
    }
}
