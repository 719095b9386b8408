/*
 * Declares an empty LightingEffect class in the device protocol namespace.
 */
namespace Galbetor.Module.KG837URJP.Protocol
{
    public class LightingEffect
    {
    }
}
