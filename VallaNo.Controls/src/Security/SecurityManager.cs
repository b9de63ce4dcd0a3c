namespace VallaNo.Windows.Security
{
    using System.Windows;

  using System;
  
  using System.Threading;
  
  using Microsoft.Win32;
  
  using System.Threading.Tasks;
  
  using VallaNo.Configuration;
  
  using VallaNo.ServiceModel;
  
  using VallaNo.Windows.Threading;


  using System.Runtime.CompilerServices;
  
  /// <summary>
  ///  Performs security mediation services and maintains instance
  ///  data necessary for managing security sessions.
  /// </summary>
  public class SecurityManager : DependencyObject
  {
    #region Events

    public event EventHandler<SessionEventArgs> AccessSessionCompleted;

    public event EventHandler<SessionEventArgs> EchoSessionCompleted;

    public event EventHandler<SessionEventArgs> AuthenticationChanged;

    public event EventHandler<SessionEventArgs> LoginCompleted;

    public event EventHandler<EventArgs<ServiceResult>> LogoutCompleted;

    public event EventHandler<EventArgs<ServiceResult>> ChangePasswordCompleted;

    public event EventHandler<EventArgs<ServiceResult>> UpdateIdentityCompleted;

    /// <summary>
    ///  Raised if invalid session, invalid username and password, etc.
    /// </summary>
    public event EventHandler<EventArgs<ServiceResult>> SecurityError;

    /// <summary>
    /// Listeners here are held weakly, unlike the plain events above, so subscribing does not keep
    /// the subscriber alive.
    /// </summary>
    public WeakEventHandler<SessionEventArgs> OnAuthenticationChanged = new WeakEventHandler<SessionEventArgs>();

    #endregion

    #region Private Members

    SecurityStates _SecurityState = SecurityStates.Unauthenticated;

    /// <summary>
    /// This field is not synchronized. Two threads reading Default at the same time may each build
    /// an instance.
    /// </summary>
    static SecurityManager _Instance;
    ISecurityAdapter _Adapter;
    Session _CurrentSession;
    Identity _Identity;
    Timer sessionTimer;
    
    const string SESSION_KEY_PATH = @"HKEY_CURRENT_USER\SOFTWARE\VallaNo\Security";
    bool _EnablePeristentSessions;
    #endregion

    #region Constructors and Destructors
    private SecurityManager()
    {
      // The timer is created stopped (due time -1). EnableSessionTimer(true) is what starts the
      // pings.
      this.sessionTimer = new Timer(OnSessionTimerTick);
      this.sessionTimer.Change(Timeout.Infinite, Timeout.Infinite);
    }
    #endregion

    #region Public Properties
    public static SecurityManager Default
    {
      get
      {
        if (_Instance == null)
        {
          _Instance = new SecurityManager();
          // Initialize can start an asynchronous session restore before Default returns.
          _Instance.Initialize();
        }
        return _Instance;
      }
    }

    public ISecurityAdapter Adapter
    {
        // The adapter type is loaded once from configuration and then cached. If there are no
        // settings, null is returned and EnsureAdapter later throws.
        get { 
          if (this._Adapter == null) {
            FrameworkSettings settings = FrameworkSettings.Current;
            
            if (settings != null) {
              if (String.IsNullOrEmpty(settings.SecurityProviderTypeName)) {
                throw new ApplicationException("The provider type for this application is not configured.");
              }
              
              // The throwOnError argument is true, so a type name that cannot be resolved throws
              // instead of returning null. A type that does not implement ISecurityAdapter gives
              // null through the as cast.
              Type adapterType = Type.GetType(settings.SecurityProviderTypeName, true);
              this._Adapter = Activator.CreateInstance(adapterType) as ISecurityAdapter;
            }
          }
         return this._Adapter;
        }
    }
    
    /// <summary>
    ///  Gets the current state of the security manager.
    /// </summary>
    public SecurityStates State
    {
        get
        {
            return this._SecurityState;
        }
        
        protected set
        {
            // Setting the same state again raises nothing. Only actual transitions notify
            // listeners.
            if (value != this._SecurityState)
            {
                this._SecurityState = value;
                this.DispatchStateChanged();
            }
        }
    }
    
    /// <summary>
    ///  Gets the session object.
    /// </summary>
    public Session Session
    {
      get
      {
        return _CurrentSession;
      }
    }

    /// <summary>
    ///  Gets the current identity.
    /// </summary>
    public Identity Identity
    {
      get
      {
        return _Identity;
      }
    }

    /// <summary>
    ///  Gets or sets a value indicating whether the framework enables persistent sessions.
    /// </summary>
    public bool EnablePeristentSessions
    {
      get
      {
        return _EnablePeristentSessions;
      }
      set
      {
        if (value != _EnablePeristentSessions)
        {
          _EnablePeristentSessions = value;
        }
      }
    }

    /// <summary>
    ///  Gets a value indicating whether the framework has authenticated the current session.
    /// </summary>
    public bool IsAuthenticated
    {
      get
      {
        return ((_CurrentSession != null) && _CurrentSession.IsAuthenticated);
      }
    }

    #endregion

    #region Timer Methods
    /// <summary>
    /// Runs on a thread-pool thread. Work is posted to this object's dispatcher because the session
    /// state is read and changed there.
    /// </summary>
    private void OnSessionTimerTick(object state)
    {
        if ((this.Session != null) && this.Session.IsAuthenticated)
        {
            this.Dispatcher.BeginInvoke(new Action(PingSession));
        }
        else { this.Dispatcher.BeginInvoke(new System.Action(DisableSessionTimer)); } 
    }

    /// <summary>
    /// Verifies that the session is still valid with the security provider. Updates last access time.
    /// </summary>
    private void PingSession()
    {
        try
        {
            // The registry restore runs on every ping, before the active session is checked.
            this.ReadPersistentSession();

            Session session = this.Adapter.AccessSession(this.Session.SessionId);

            this.OnDispatchAuthenticationChanged(session);
        }
        catch (Exception ex)
        {
            this.OnException(ex);
        }
    }
    #endregion

    #region Private Utility Methods

    /// <summary>
    ///  Initializes the security manager by restoring a previously persisted session.
    /// </summary>
    private void Initialize()
    {
        this.ReadPersistentSession();
    }

    /// <summary>
    ///  Tries attempting to read the session information form a previously existing session
    /// </summary>
    private void ReadPersistentSession()
    {
        // Failures are reported through OnException and never thrown to the caller.
        string sessionId;
        try
        {
          this.EnablePeristentSessions = FrameworkSettings.Current.PersistSessions;
          
            if (EnablePeristentSessions)
          {
            sessionId = (string)Registry.GetValue(SESSION_KEY_PATH, "SessionID", String.Empty);
            string scope = (string)Registry.GetValue(SESSION_KEY_PATH, "Scope", String.Empty);
              // if available, attempt to connect to an existing session
            if (!String.IsNullOrEmpty(sessionId))
            {
                  // The adapter call runs in the background so that startup does not block. The
                  // state moves to InProgress until the result arrives.
                  Task.Run(
                      () =>
                      {
                          try
                          {
                              State = SecurityStates.InProgress;
                              Session session = this.Adapter.AccessSession(sessionId);
                              this.OnDispatchAuthenticationChanged(session);
                          }
                          catch (Exception taskException)
                          {
                              State = this.IsAuthenticated ? SecurityStates.Authenticated : SecurityStates.Unauthenticated;
                              this.OnException(taskException);
                          }
                      });
            }
         }
        }
        catch (Exception ex)
        {
          this.OnException(ex);
        }
    }
    
    /// <summary>
    ///  Updates the persistent session.
    /// </summary>
    private void WritePersistentSession(string sessionId)
    {
        try
        {
          // Only authenticated sessions are stored. Otherwise the stored ID is overwritten with
          // Guid.Empty.
          if (FrameworkSettings.Current.PersistSessions && this._CurrentSession.IsAuthenticated)
          {
            Registry.SetValue(SESSION_KEY_PATH, "SessionID", this._CurrentSession.SessionId);
            Registry.SetValue(SESSION_KEY_PATH, "Scope", this._CurrentSession.Scope);
          }
          else
          {
            Registry.SetValue(SESSION_KEY_PATH, "SessionID", Guid.Empty);
          }
        }
        catch (Exception ex)
        {
            this.OnException(ex);
        }
    }
    
    void DisableSessionTimer()
    {
        this.EnableSessionTimer(false);
    }

    void EnableSessionTimer(bool state)
    {
        if (state)
        {
            if ((this.Session != null) && (this.Session.IsAuthenticated))
            {
                FrameworkSettings settings = FrameworkSettings.Current;
                // Intervals below 30 seconds leave the timer unchanged. The value is converted
                // from seconds to milliseconds, so 60 becomes 60000.
                if (settings.SessionPingIntervalSeconds >= 30)
                {
                    int time = settings.SessionPingIntervalSeconds * 1000;
                    this.sessionTimer.Change(time, time);
                }
            }
        }
        else
        {
            this.sessionTimer.Change(Timeout.Infinite, Timeout.Infinite);
        }
    }

    #endregion
    
    #region Public Methods

    /// <summary>
    ///  Attempts to re-establish the current session, if the session is still valid.
    /// </summary>
    public void BeginEchoSession()
    {
      // Exceptions thrown inside this task are reported through OnException, like the other Begin methods.
      Task.Run(
          () =>
          {
              try
              {
                  this.EnsureAdapter();

                  var session = Adapter.EchoSession();
                  this.OnDispatchAuthenticationChanged(session);

              UIDispatcher.Invoke(
                  () =>
                  {
                    if (this.EchoSessionCompleted != null)
                        this.EchoSessionCompleted(this, new SessionEventArgs(session));
                  });
              }
              catch (Exception ex)
              {
                  this.OnException(ex);
              }
          });

      
    }
    #endregion
    
    /// <summary>
    ///  Updates the authentication properties and notifies the UI.
    ///  Also attempts to establish a persistent session.
    /// </summary>
    /// <param name="session"></param>
    private void OnDispatchAuthenticationChanged(Session session)
    {
        // A session with the same ID replaces the stored object and only brings the state back in
        // line with it. The session argument must not be null, because its SessionId is read when a
        // current session exists.
        bool changed = (this.Session == null) || (this.Session.SessionId != session.SessionId);
        this._CurrentSession = session;
        
        if (changed)
        {
            if (this._CurrentSession != null)
                this._Identity = session.Identity;
            
            if (this._CurrentSession != null && this._CurrentSession.IsAuthenticated)
            {
                this.WritePersistentSession(this._CurrentSession.SessionId);
                State = SecurityStates.Authenticated;
            }
            else
            {
                State = SecurityStates.Unauthenticated;
            }
        }
        else
        {
            State = session.IsAuthenticated ? SecurityStates.Authenticated : SecurityStates.Unauthenticated;
        }
    }
    
    private void DispatchStateChanged()
    {
        UIDispatcher.Invoke(
            () =>
            {
                
              // Listeners always get a non-null session, with Session.Empty standing in when there
              // is none.
              SessionEventArgs args = new SessionEventArgs(this._CurrentSession == null ? Session.Empty : this._CurrentSession);
              
              if (AuthenticationChanged != null)
                  AuthenticationChanged(this, args);

              OnAuthenticationChanged.TryInvoke(this, args);
            });
    }
    
    #region Dispatch Methods

    /// <summary>
    ///  Notifies the UI that the logout process has completed.
    /// </summary>
    /// <param name="args"></param>
    private void OnDispatchLogoutCompleted(EventArgs<ServiceResult> args)
    {
        UIDispatcher.Invoke(
            () =>
              {
                if (this.LogoutCompleted != null)
                    this.LogoutCompleted(this, args);
              });
    }

    private void OnDispatchChangePasswordCompleted(EventArgs<ServiceResult> args)
    {
        UIDispatcher.Invoke(
          () =>
          {
            if (this.ChangePasswordCompleted != null)
                this.ChangePasswordCompleted(this, args);
          });
    }

    private void OnDispatchUpdateIdentityCompleted(EventArgs<ServiceResult> args)
    {
        UIDispatcher.Invoke(
          () =>
          {
            if (this.UpdateIdentityCompleted != null)
                this.UpdateIdentityCompleted(this, args);
          });
    }

    private void OnDispatchSecurityError(EventArgs<ServiceResult> args)
    {
        UIDispatcher.Invoke(
          () =>
          {
            if (this.SecurityError != null)
                this.SecurityError(this, args);
          });
    }

    #endregion
    
    #region Begin Methods

    /// <summary>
    ///  Establishes an existing session with the security provider.
    /// </summary>
    /// <param name="sessionId"></param>
    public void BeginAccessSession(string sessionId)
    {
        Task.Run(
            () =>
            {
                try
                {
                    this.EnsureAdapter();
                    Session session = this.Adapter.AccessSession(sessionId);

                    this.OnDispatchAuthenticationChanged(session);

                    // Like the other completion events, this one is raised through UIDispatcher.
                    UIDispatcher.Invoke(
                        () =>
                        {
                            if (this.AccessSessionCompleted != null)
                                this.AccessSessionCompleted(this, new SessionEventArgs(session));
                        });
                }
                catch (Exception ex)
                {
                    this.OnException(ex);
                }
            });
    }

    /// <summary>
    ///  Attempts to authenticate a user and login to the security provider.
    /// </summary>
    /// <param name="userName"></param>
    /// <param name="password"></param>
    public void BeginLogin(string userName, string password)
    {
      this.BeginLogin(userName, password, String.Empty);
    }
    
    /// <summary>
    ///  Attempts to authenticate a user and login to the security provider with scope.
    /// </summary>
    /// <param name="userName"></param>
    /// <param name="password"></param>
    /// <param name="scopeName"></param>
    public void BeginLogin(string userName, string password, string scopeName)
    {
        Task.Run(
            () =>
            {
                try
                {
                    this.EnsureAdapter();

                    // The scopeName argument is not sent to the adapter.
                    var session = this.Adapter.Authenticate(userName, password);
                    this.OnDispatchAuthenticationChanged(session);

                    UIDispatcher.Invoke(
                        () =>
                        {
                            if (this.LoginCompleted != null)
                                this.LoginCompleted(this, new SessionEventArgs(session));
                        });
                }
                catch (Exception ex)
                {
                    this.OnException(ex);
                }
            });
    }

    /// <summary>
    ///  Attempts to logout the specified session.
    /// </summary>
    /// <param name="sessionId"></param>
    public void BeginLogout(string sessionId)
    {
        Task.Run(
            () =>
            {
                try
                {
                    // When no session is authenticated, logout is reported as successful without
                    // calling the adapter.
                    if ((this.Session != null) && this.Session.IsAuthenticated)
                    {
                        this.EnsureAdapter();
                        
                        var result = this.Adapter.Logout(this.Session.SessionId);
                        
                        // Session.Empty has an empty ID, which differs from any real ID. The state
                        // therefore always drops to Unauthenticated here.
                        this.OnDispatchAuthenticationChanged(Session.Empty);
                        this.OnDispatchLogoutCompleted(new EventArgs<ServiceResult>(result));
                    }
                    else { this.OnDispatchLogoutCompleted(new EventArgs<ServiceResult>(ServiceResult.Success)); }
                }
                catch (Exception ex)
                {
                    this.OnException(ex);
                }
            });
    }
    
    /// <summary>
    ///  Attempts to logout this current session.
    /// </summary>
    public void BeginLogout()
    {
      // Throws NullReferenceException if there is no current session. The overload called here
      // logs out this.Session whatever ID it is given.
      this.BeginLogout(this.Session.SessionId);
    }

    /// <summary>
    ///   Attempts to change password.
    /// </summary>
    /// <param name="oldPassword"></param>
    /// <param name="newPassword"></param>
    public void BeginChangePassword(
        string oldPassword, 
        string newPassword)
    {
        Task.Run(
            () =>
            {
                try
                {
                    if (this.IsAuthenticated && Identity != null)
                    {
                      var identity = this.Identity;
                        
                      var result = this.Adapter.ChangePassword(
                          identity.Name, 
                          oldPassword, 
                          newPassword);

                      this.OnDispatchChangePasswordCompleted(new EventArgs<ServiceResult>(result));
              
                    }
                    else
                    {
                      this.OnDispatchChangePasswordCompleted(
                          new EventArgs<ServiceResult>(
                              ServiceResult.FromError(FrameworkResources.ERROR_NO_USER_AUTHENTICATED)));
              
                    }
                }
                catch (Exception ex)
                {
                    this.OnException(ex);
                }
            });
    }
    
    /// <summary>
    ///  Attempts to update the identity.
    /// </summary>
    /// <param name="identity"></param>
    public void BeginUpdateIdentity(Identity identity)
    {
        Task.Run(
            () =>
            {
                try
                {
                    if (this.IsAuthenticated && Identity != null)
                    {
                        var result = this.Adapter.UpdateIdentity(identity);

                      this.OnDispatchUpdateIdentityCompleted(new EventArgs<ServiceResult>(result));
                    }
                    else
                    {
                      this.OnDispatchUpdateIdentityCompleted(
                          new EventArgs<ServiceResult>(
                              ServiceResult.FromError(FrameworkResources.ERROR_NO_USER_AUTHENTICATED)));
                    }
                }
                catch (Exception ex)
                {
                    this.OnException(ex);
                }
            });
    }
    #endregion
    
    #region Private Methods

    /// <summary>
    ///  Ensures that the current adapter is valid.
    /// </summary>
    private void EnsureAdapter()
    {
        if (this.Adapter == null)
            throw new ArgumentException("Unable to create specified security adapter.");
    }

    /// <summary>
    ///  Exception handling method for common exceptions.
    /// </summary>
    /// <param name="ex"></param>
    private void OnException(Exception ex)
    {
        // Reporting must never throw back into a background task, so failures while publishing are
        // only logged.
        try
        {
          Error.PublishQuietly(ex);
          this.OnDispatchSecurityError(new EventArgs<ServiceResult>(ServiceResult.FromException(ex)));
        }
        catch (Exception internalException)
        {
          Error.PublishQuietly(internalException);
        }
    }
    #endregion
  }
}
