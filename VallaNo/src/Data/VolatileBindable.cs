/*
 * Refreshes chosen properties when BroadcastService delivers an object. Each instance registers as
 * a receiver when built and removes itself in its finalizer. On each delivery it raises
 * property-changed for the properties whose BroadcastVolatileAttribute context matches.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using VallaNo.ComponentModel;
using VallaNo.Reflection;

namespace VallaNo.Data
{
	public class VolatileBindable : Bindable, IObjectReceiver
	{
		private List<PropertyInfo>
			_VolatileProperties;

		public VolatileBindable()
		{
			BroadcastService.RegisterReceiver(this);
		}

		~VolatileBindable()
		{
			BroadcastService.RemoveReceiver(this);
		}

		protected List<PropertyInfo>	VolatileProperties
		{
			get
			{
				// Found by reflection on the first read and kept for the life of the instance.
				if (_VolatileProperties == null)
					_VolatileProperties =
						ReflectionUtility.GetPropertiesWithAttribute<BroadcastVolatileAttribute>(GetType());

				return _VolatileProperties;
			}
		}

		public virtual void	OnObjectReceived(string context, object data)
		{
			if (VolatileProperties != null && VolatileProperties.Count > 0)
			{
				// A property matches when its attribute's Context equals the received context or
				// is "BroadcastService.All"; the data argument is not read.
				var buddies =
					from PropertyInfo prop in VolatileProperties
					where prop.GetCustomAttribute<BroadcastVolatileAttribute>().Context == context
					|| prop.GetCustomAttribute<BroadcastVolatileAttribute>().Context == "BroadcastService.All"
					select prop;

				foreach (var prop in buddies)
					RaisePropertyChanged(prop.Name);
			}
		}
	}
}
