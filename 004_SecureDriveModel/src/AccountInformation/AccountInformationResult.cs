/*
 * Holds an account's usage, quota, role and encryption flag, and derives the share of quota used.
 * The role defaults to "USER" until set.
 */
using SecureDrive.Model.Enum;
using System;
using SecureDrive.Model;

namespace SecureDrive.Model.AccountInformation
{
	public class AccountInformationResult
	{
        public status status { get; set; }
        public double used_space { get; set; }
        public string email { get; set; }

        private string _role = "USER";
        public string role { get => _role; set => _role = value; }
        public double max_quota { get; set; }
        public int id { get; set; }

        public DateTime expiration_date { get; set; }
        public bool using_encryption { get; set; }


        public decimal GetUsePercentage
		{
			get
			{

				// A zero quota returns 0 rather than dividing by zero.
				if (max_quota == 0)
				{
					return 0;
				}
				// Example: used_space 250 and max_quota 1000 give 250 / 1000 * 100 = 25.00. The
				// decimal casts and rounding keep two places.
				return Math.Round((decimal)used_space / (decimal)max_quota * 100, 2);
			}
		}
	}
}
