/*
 * Lists three particle render modes, with fixed integers from 0 to 2.
 */
namespace UiParticles
{
    public enum UiParticleRenderMode
    {
        Billboard = 0,
        StreachedBillboard = 1,
        Mesh = 2,
    }
}
