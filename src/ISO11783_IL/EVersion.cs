/*
 * The versions a node's IOP and PDD groups choose from; an invalid version attribute is taken as
 * eAUTO.
 */
namespace ISO11783
{
    public enum EVersion
    {
        eIOP_V1,
        eAUTO
    }
}
