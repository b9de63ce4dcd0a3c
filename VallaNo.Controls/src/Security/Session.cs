namespace VallaNo.Windows.Security
{
  using System;
  
  

  /// <summary>
  /// A security session. It is authenticated only when it has both a non-empty ID and an
  /// authenticated identity.
  /// </summary>
  public class Session
  {
    #region Constructors and Destructors
    public Session()
    {
    }

    public Session(
            string sessionId, 
            Identity identity)
    {
      this._SessionId = sessionId;
      this._Identity = identity;
    }
    #endregion

    #region Public Properties

    static Session _Current;
    public static Session Current
    {
        get
        {
            return _Current;
        }
        internal set
        {
            _Current = value;
        }
    }
      
    /// <summary>
    ///  Gets a value indicating whether the current session is authenticated.
    /// </summary>
    public bool IsAuthenticated
    {
        get
        {
            return this._Identity != null && this._Identity.IsAuthenticated && !String.IsNullOrEmpty(this._SessionId);
        }
    }
    
    string _SessionId;
    /// <summary>
    ///   Gets or sets the session's identifier.
    ///   </summary>
    public string SessionId
    {
        get
        {
            return this._SessionId;
        }
        
        set
        {
            this._SessionId = value;
        }
    }
    
    string _ClientAddress;
    /// <summary>
    ///   Gets or sets the session's client address.
    /// </summary>
    public string ClientAddress
    {
        get
        {
            return this._ClientAddress;
        }
        
        set
        {
            this._ClientAddress = value;
        }
    }
    
    DateTime _LastAccess;
    /// <summary>
    ///   Gets or sets the last access time.
    /// </summary>
    public DateTime LastAccess
    {
        get
        {
            return this._LastAccess;
        }
        
        set
        {
            this._LastAccess = value;
        }
    }
    
    Identity _Identity;
    /// <summary>
    ///   Gets or sets the identity.
    /// </summary>
    public Identity Identity
    {
        get
        {
            return this._Identity;
        }
        
        set
        {
            this._Identity = value;
        }
    }
    
    string _Scope;
    /// <summary>
    ///   Gets or sets the session's scope.
    ///   Scope can be defined by the Session Manager providers.
    ///   Ex: OUTBOUND.
    ///   </summary>
    public string Scope
    {
        get
        {
            return this._Scope;
        }
        
        set
        {
            this._Scope = value;
        }
    }

    string _Error;
    /// <summary>
    ///   Gets or sets the session error.
    /// </summary>
    public string Error
    {
        get
        {
            return this._Error;
        }

        set
        {
          this._Error = value;
        }
    }

#endregion

    #region Public Methods

    /// <summary>
    /// Equals compares by value, and the hash is taken from the session ID, so equal sessions
    /// have the same hash code in hashed collections.
    /// </summary>
    public override int GetHashCode()
    {
        return this.SessionId == null ? 0 : StringComparer.CurrentCulture.GetHashCode(this.SessionId);
    }

    public override string ToString()
    {
        return this.SessionId;
    }

    public override bool Equals(object obj)
    {
        if ((obj != null) && (obj is Session))
        {
          Session session = (Session) obj;
      
            // Two sessions are equal only when both have an identity. Two sessions with no
            // identity are never equal, even with the same ID.
            if ((session != null) &&
                (String.Compare(this.SessionId, session.SessionId) == 0) &&
                (this.Identity != null) &&
                (session.Identity != null) &&
                (String.Compare(this.Identity.Name, session.Identity.Name) == 0))
            {
                return true;
            }
        }
  
        return false;
    }
    #endregion

    #region Public Static Methods

    /// <summary>
    /// A new instance is returned on every read, so callers may change it freely, as FromException
    /// does.
    /// </summary>
    public static Session Empty
    {
      get
      {
        return new Session(String.Empty, null);
      }
    }

    public static Session FromException(Exception ex)
    {
      Session instance = Session.Empty;
      instance.Error = ex.Message;
      return instance;
    }
    #endregion
  }
}
