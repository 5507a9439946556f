/*
 * On its first call, builds a Unity container that maps the service interfaces to their Android
 * and shared implementations. It then checks that the business-logic manager resolves and that
 * BLManager.Instance is set.
 */
using System;
using Unity;
using SecureDrive.Api.Interfaces;
using SecureDrive.Api.Manager;
using SecureDrive.BL.Interfaces;
using SecureDrive.BL.Manager;

namespace SecureDrive.Droid
{
	internal static class UnityContainerHelper
	{
		static UnityContainer container;

		public static void Ensure()
		{
			if (container == null)
			{
				container = new UnityContainer();
				container.RegisterType<ISaveFile, SaveFile_Android>();
				container.RegisterType<ICrypto, Crypto>();
				container.RegisterType<IRestClient, RestClient>();
				container.RegisterType<IApiManager, ApiManager>();
				container.RegisterType<IBLManager, BLManager>();

				var obj_BLManager = container.Resolve<IBLManager>();
				if (obj_BLManager == null)
				{
					throw new Exception();
				}
			}

			// Checked on every call, not only the first, so a missing instance throws right away.
			if(BLManager.Instance == null)
			{
				throw new Exception();

			}
		}
	}
}
