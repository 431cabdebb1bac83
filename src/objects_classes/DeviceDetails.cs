/*
 * Describes a device by a name and an optional IP address, with value equality. The == operator
 * compares names and addresses, and two devices without addresses match by name alone; != and
 * Equals both go through ==. ToString adds the address in parentheses only when there is one and
 * the name is not "Manual Connect". CieColorSettings holds X, Y and LUX values for red, green,
 * blue and white, plus warm and cool CCT values.
 */
using System;
using System.Net;

namespace Zenmedex.objects_classes
{
    public class DeviceDetails
    {
        public  System.Net.IPAddress  ipAddress { get; set; }
        public  string              deviceName { get; set; }



        public override string ToString()
        {
            if (ipAddress == null)
                return deviceName;

            if (deviceName == "Manual Connect")
                return deviceName;

            return deviceName + " (" + ipAddress.ToString() + ")";
        }

        public static bool operator ==(DeviceDetails lhs, DeviceDetails rhs)
        {
            // ReferenceEquals keeps the null check from calling this operator again. Two nulls are
            // equal, and one null is not.
            if (ReferenceEquals(lhs, null) || ReferenceEquals(rhs, null))
                return ReferenceEquals(lhs, rhs);

            // If only one side has an address, the devices differ even when their names match.
            if (lhs.ipAddress == null || rhs.ipAddress == null)
            {
                if (lhs.ipAddress == null && rhs.ipAddress == null)
                {
                    if (lhs.deviceName == rhs.deviceName)
                        return true;
                    else return false;
                }
                else return false;
            }
            else
            return lhs.deviceName == rhs.deviceName && lhs.ipAddress.Equals(rhs.ipAddress);
        }
        public static bool operator !=(DeviceDetails lhs, DeviceDetails rhs)
        {
            return !(lhs == rhs);
        }
        public override bool Equals(object obj)
        {
            // The runtime types must match exactly, so an instance of a subclass never equals a
            // DeviceDetails instance.
            if (obj == null || !GetType().Equals(obj.GetType()))
            {
                return false;
            }
            else
            {
                return this == (DeviceDetails)obj;
            }
        }
    }
}

namespace Zenmedex.objects_classes
{
    public class CieColorSettings
    {
        public float RED_X;
        public float RED_Y;
        public float RED_LUX;

        public float GREEN_X;
        public float GREEN_Y;
        public float GREEN_LUX;

        public float BLUE_X;
        public float BLUE_Y;
        public float BLUE_LUX;

        public float WHITE_X;
        public float WHITE_Y;
        public float WHITE_LUX;

        public int CCT_WARM;
        public int CCT_COOL;

    };
}
