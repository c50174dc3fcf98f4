// Stand-in for VContainer.VContainerException: a registration is missing or cannot be built.
using System;

namespace VContainer
{
    public class VContainerException : Exception
    {
        public readonly Type InvalidType;
        public VContainerException(Type invalidType, string message) : base(message) { InvalidType = invalidType; }
    }
}
