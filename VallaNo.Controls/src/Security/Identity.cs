/*
 * Holds a user's name, profile fields and sets of permission and role names, and answers IIdentity
 * queries from them. The static Current reads the identity of Session.Current and returns null
 * when no session is set. Permission and role checks look names up in sets that are created on
 * first access, so callers add entries through the Permissions and Roles properties themselves.
 */
namespace VallaNo.Windows.Security
{
  using System;
  
  using System.Security.Principal;
  
  using System.Collections.Generic;
  
  
  using VallaNo.Data;

  public class Identity : Bindable, IIdentity
  {
    public static Identity Current 
    { 
        get 
        {
          if (Session.Current == null) 
              return null;
            
          return Session.Current.Identity;
        }
    }

      
    #region Constructors and Destructors

    public Identity()
    {
    }
    
    public Identity(string name)
    {
        this._Name = name;
    }

    #endregion

    /// <summary>
    ///  From IIdentity
    /// </summary>
    public string AuthenticationType
    {
        get
        {
            return "VallaNo.SAFSecure";
        }
    }

    /// <summary>
    /// True whenever Name has been given a non-null value, whether through the constructor or the
    /// setter; nothing else is checked.
    /// </summary>
    public bool IsAuthenticated
    {
        get
        {
            return this._Name != null;
        }
    }
    
    #region IIdentity

    private string _Name;
    public string Name
    {
        get
        {
            return this._Name;
        }

        set
        {
            this._Name = value;
        }
    }
    
    private string _FirstName;
    public string FirstName
    {
        get
        {
            return this._FirstName;
        }

        set
        {
            this._FirstName = value;
        }
    }
    
    private string _LastName;
    public string LastName
    {
        get
        {
            return this._LastName;
        }

        set
        {
            this._LastName = value;
        }
    }
    
    private string _ExternalId;
    public string ExternalId
    {
        get
        {
            return this._ExternalId;
        }

        set
        {
            this._ExternalId = value;
        }
    }
    
    private object _Tag;
    public object Tag
    {
        get 
        {
            return _Tag;
        }
        
        set
        {
            _Tag = value;
        }
    }
    
    private object _NativeIdentity;
    public object NativeIdentity
    {
        get 
        {
            return _NativeIdentity;
        }
        
        set
        {
            _NativeIdentity = value;
        }
    }
    
    /// <summary>
    /// Created empty on first read, so Permissions never returns null and HasPermission works
    /// before any entry is added.
    /// </summary>
    private HashSet<String> _Permissions;
    public HashSet<String> Permissions
    {
        get
        {
            if (_Permissions == null)
                _Permissions = new HashSet<String>();
            return _Permissions;
        }
    }
    
    private HashSet<String> _Roles;
    public HashSet<String> Roles
    {
        get
        {
            if (_Roles == null)
                _Roles = new HashSet<String>();
            return _Roles;
        }
    }
    #endregion
    
    #region Public Methods
    
    /// <summary>
    /// Lookups use the set's default string equality, so a name must match exactly, including case.
    /// Both checks are virtual so a subclass can replace the lookup.
    /// </summary>
    public virtual bool HasPermission(String permissionName)
    {
       return Permissions.Contains(permissionName);
    }
    
    public virtual bool IsInRole(String roleName)
    {
       return Roles.Contains(roleName);
    }
    #endregion
  }
}
