/*
 * A broadcast receiver that tracks connectivity in MyGlobals.networkState. Start registers this
 * instance for connectivity-change broadcasts and subscribes OnNetworkStatusChanged to its own
 * ConnectionStatusChanged event, so each broadcast raises that event and stores the active
 * network's state. Stop undoes both steps. Calling Start twice, or Stop before Start, throws
 * InvalidOperationException.
 */
using System;
using System.Net.NetworkInformation;
using Android.Content;
using Android.Telephony;
using Android.Media;
using Android.Util;
using Android.Net;

namespace AlarmClock.Droid.Services
{
	[BroadcastReceiver()]
	public class NetworkReceiver : BroadcastReceiver
	{
		NetworkReceiver networkReceiver;
		public Context context;
		public override void OnReceive(Context context, Intent intent)
		{
			// Keeps the first context delivered; OnNetworkStatusChanged reads it back through the
			// sender.
			if (this.context == null)
			{
				this.context = context;
			}

			if (ConnectionStatusChanged != null)
			{
				ConnectionStatusChanged(this, EventArgs.Empty);
			}
		}


		public event EventHandler ConnectionStatusChanged;


		public void Start()
		{
			// networkReceiver serves as the "started" flag for both Start and Stop.
			if (this.networkReceiver != null)
				throw new InvalidOperationException("Network status monitoring already active.");
			this.networkReceiver = this;

			this.networkReceiver.ConnectionStatusChanged += new EventHandler(OnNetworkStatusChanged);
			Android.App.Application.Context.RegisterReceiver(this.networkReceiver, new IntentFilter("android.net.conn.CONNECTIVITY_CHANGE"));
		}


		void OnNetworkStatusChanged(object sender, EventArgs e)
		{
			var connectivity = (ConnectivityManager)(((NetworkReceiver)sender).context.GetSystemService(Context.ConnectivityService));
			var info = connectivity.ActiveNetworkInfo;

			if (info != null)
			{
				var state = info.GetState();
				// The stored state is replaced only when it differs from the current one.
				if (MyGlobals.networkState != info.GetState())
				{
					MyGlobals.networkState = state;
				}
			}
			else if (MyGlobals.networkState != NetworkInfo.State.Unknown)
			{
				MyGlobals.networkState = NetworkInfo.State.Unknown;
			}
		}


		public void Stop()
		{
			if (this.networkReceiver == null)
				throw new InvalidOperationException("Network status monitoring not active.");

			Android.App.Application.Context.UnregisterReceiver(this.networkReceiver);
			// Removing a freshly created delegate works because delegate equality compares the
			// target and the method.
			this.networkReceiver.ConnectionStatusChanged -= new EventHandler(OnNetworkStatusChanged);
			this.networkReceiver = null;
		}
	}


}
