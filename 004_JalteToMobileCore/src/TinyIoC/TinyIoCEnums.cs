namespace TinyIoC
{
    /// <summary>
    /// Used to control resolution of unregistered types
    /// </summary>
    public enum UnregisteredResolutionActions
    {
        /// <summary>
        /// Attempt to resolve type, even if the type isn't registered.
        /// 
        /// Registered types/options will always take precedence.
        /// </summary>
        AttemptResolve,

        /// <summary>
        /// Fail resolution if type not explicitly registered
        /// </summary>
        Fail,

        /// <summary>
        /// Attempt to resolve unregistered type if requested type is generic
        /// and either no registration exists for the specific type or generic
        /// 
        /// parameters are explicitly specified.
        /// </summary>
        GenericsOnly
    }

    /// <summary>
    /// Used to control behavior when a named resolution fails
    /// </summary>
    public enum NamedResolutionFailureActions
    {
        /// <summary>
        /// Fallback to resolving unnamed types
        /// </summary>
        AttemptUnnamedResolution,

        /// <summary>
        /// Throw an exception
        /// </summary>
        Fail
    }

    /// <summary>
    /// Used to control behavior when an implementation is registered more than once
    /// </summary>
    public enum DuplicateImplementationActions
    {
        /// <summary>
        /// Keep a single registration
        /// </summary>
        RegisterSingle,

        /// <summary>
        /// Keep multiple registrations
        /// </summary>
        RegisterMultiple,

        /// <summary>
        /// Throw an exception
        /// </summary>
        Fail,
    }
}
