/*
 * Serializable enums exchanged with the update service, each mapped to a data-contract name and
 * namespace so that the wire values match the service's schema.
 */
namespace System.Net {
    
    
    [global::System.Runtime.Serialization.DataContractAttribute(Name="CookieVariant", Namespace="http://schemas.datacontract.org/2004/07/System.Net")]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    public enum CookieVariant : int {
        
        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        Unknown = 0,
        
        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        Plain = 1,
        
        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        Rfc2109 = 2,
        
        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        Rfc2965 = 3,
        
        /// <summary>
        /// Default has the same underlying value, 2, as Rfc2109, so a received 2 cannot tell the
        /// two names apart.
        /// </summary>
        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        Default = 2,
    }
}

namespace Telerik.WebSite.DataContracts {
    
    /// <summary>
    /// Distinguishes official files from nightly builds as numeric values 0 and 1.
    /// </summary>
    [global::System.Runtime.Serialization.DataContractAttribute(Name="FileType", Namespace="http://schemas.datacontract.org/2004/07/Telerik.WebSite.DataContracts")]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    public enum FileType : int {
        
        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        Official = 0,
        
        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        NightBuild = 1,
    }
}
