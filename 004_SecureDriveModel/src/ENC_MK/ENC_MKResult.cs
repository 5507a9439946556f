/*
 * Carries the enc_mk string and a set_on value stored as a double.
 */
using System;

namespace SecureDrive.Model.ENC_MK
{
	public class ENC_MKResult
	{
        public String enc_mk { get; set; }
        public double set_on { get; set; }
    }
}
