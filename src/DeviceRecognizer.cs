/*
 * Matches attached devices against rules in an embedded XML file, which is loaded once when the
 * class is first used. TryRecognize walks the rule entries in document order and evaluates each
 * entry's Requires query recursively through DoesMatch. In that query, All and Any combine
 * subqueries, Self tests the device itself, and Child or Descendant test devices below it.
 * Attributes on a query element are ANDed constraints checked by DoesMatchDevice. The first
 * matching entry is wrapped as a port-owning device object, and TryFind reuses the same attribute
 * tests to locate the device behind a port.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml.Linq;

using Devices;

using DaldeNor.Extensions;


namespace DaldeNor
{
    static class DeviceRecognizer
    {
        private static readonly XDocument _devicesDocument;


        static DeviceRecognizer()
        {
            // Resolves to "DaldeNor.Resources.Devices.xml"; if no resource has that name the stream
            // is null and loading throws, so the type fails to initialise on first use.
            var resourceName = $"{nameof(DaldeNor)}.Resources.{nameof(Devices)}.xml";
            using (var devicesStream = typeof(DeviceRecognizer).Assembly.GetManifestResourceStream(resourceName))
            {
                _devicesDocument = XDocument.Load(devicesStream);
            }
        }

        /// <summary>
        /// Returns the device that a port's query element selects, rather than only testing for it.
        /// Only Child and Descendant are accepted and any other element name throws. Only the
        /// element's attributes are checked here, not its nested elements.
        /// </summary>
        public static IDevice TryFind(IDevice device, XElement element)
        {
            switch (element.Name.LocalName)
            {
                case "Child":
                    return TryFindChildDevice(device, element);
                case "Descendant":
                    return TryFindDescendentDevice(device, element);
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Returns null when no entry matches the device.
        /// </summary>
        public static IIxdefenDevice TryRecognize(IDevice device)
        {
            foreach (var deviceElement in _devicesDocument.Root.Elements())
            {
                // Single throws unless Requires holds exactly one query element, so several
                // conditions must be grouped under All or Any.
                var queryElement = deviceElement.Element("Requires").Elements().Single();

                // Entries are tried in document order and the first match wins, so a specific
                // entry must come before a broader one that would also match.
                if (DoesMatch(device, queryElement))
                {
                    // The entry's element name selects the wrapper type; an unknown name throws
                    // even though the device matched.
                    switch (deviceElement.Name.LocalName)
                    {
                        case "ThunderboltDevice":
                            return new ThunderboltDevice(deviceElement, device);
                        case "USBDevice":
                            return new USBDevice(deviceElement, device);
                        default:
                            throw new NotImplementedException();
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Recursive evaluator. All over no elements is true and Any over no elements is false,
        /// following LINQ All and Any. An unknown element name throws.
        /// </summary>
        private static bool DoesMatch(IDevice device, XElement element)
        {
            switch (element.Name.LocalName)
            {
                case "All":
                    return DoesMatchAll(device, element.Elements());
                case "Any":
                    return DoesMatchAny(device, element.Elements());
                case "Self":
                    return DoesMatchSelf(device, element);
                case "Child":
                    return DoesMatchChildDevice(device, element);
                case "Descendant":
                    return DoesMatchDescendantDevice(device, element);
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Only the descendant's attributes are tested, with ACPI paths taken relative to the
        /// starting device; nested elements of a Descendant query are not evaluated here, unlike
        /// Child.
        /// </summary>
        private static bool DoesMatchDescendantDevice(IDevice device, XElement element)
        {
            return device.HasDescendent(descendant => DoesMatchDevice(descendant, element, device));
        }

        /// <summary>
        /// Attributes are tested on the device itself, then every nested query runs with the same
        /// device as context, so Self acts as a guard in front of further conditions.
        /// </summary>
        private static bool DoesMatchSelf(IDevice device, XElement element)
        {
            return DoesMatchDevice(device, element) && DoesMatchAllChildElements(device, element);
        }

        /// <summary>
        /// One child must satisfy both its attributes and all nested queries. The nested queries
        /// then run with that child as context, which lets a rule descend one level at a time. ACPI
        /// paths are measured from the parent being queried.
        /// </summary>
        private static bool DoesMatchChildDevice(IDevice device, XElement element)
        {
            return device.Children.Any(childDevice => DoesMatchDevice(childDevice, element, device)
                                                                    && DoesMatchAllChildElements(childDevice, element));
        }

        /// <summary>
        /// Port skips null results and treats them as no device found on this root.
        /// </summary>
        private static IDevice TryFindChildDevice(IDevice device, XElement element)
        {
            return device.Child(child => DoesMatchDevice(child, element, device));
        }

        private static IDevice TryFindDescendentDevice(IDevice device, XElement element)
        {
            return device.Descendent(child => DoesMatchDevice(child, element, device));
        }

        private static bool DoesMatchAllChildElements(IDevice device, XElement element)
        {
            return element.Elements().All(childElement => DoesMatch(device, childElement));
        }

        private static bool DoesMatchAny(IDevice device, System.Collections.Generic.IEnumerable<XElement> elements)
        {
            return elements.Any(childElement => DoesMatch(device, childElement));
        }

        private static bool DoesMatchAll(IDevice device, System.Collections.Generic.IEnumerable<XElement> elements)
        {
            return elements.All(childElement => DoesMatch(device, childElement));
        }

        /// <summary>
        /// Each attribute is an ANDed constraint, and the first one that fails returns false. An
        /// element with no attributes matches any device, and an unknown attribute name throws.
        /// relativeDevice is the device the query started from and anchors ACPI path comparisons;
        /// it defaults to the parent, or to the grandparent for ParentACPIPath.
        /// </summary>
        private static bool DoesMatchDevice(IDevice device, XElement deviceElement, IDevice relativeDevice = null)
        {
            foreach (var attribute in deviceElement.Attributes())
            {
                switch (attribute.Name.LocalName)
                {
                    case "Class":
                        if (!DoesMatchClass(device, attribute.Value))
                            return false;
                        break;
                    case "IsInLocalMachineContainer":
                        if (!DoesMatchIsInLocalMachineContainer(device, bool.Parse(attribute.Value)))
                            return false;
                        break;
                    case "HardwareID":
                        // The value is a regular expression that must match at least one of the
                        // device's hardware IDs; a device without any matches none.
                        if (!DoesMatchAny(attribute.Value, device.HardwareIDs()))
                            return false;
                        break;
                    case "ACPIPath":
                        if (!DoesMatchACPIPath(attribute.Value, device, relativeDevice ?? device.Parent))
                            return false;
                        break;
                    case "ParentACPIPath":
                        // Tests the parent's ACPI path, measured from the query's starting device
                        // or else from the grandparent.
                        if (!DoesMatchACPIPath(attribute.Value, device.Parent, relativeDevice ?? device.Parent.Parent))
                            return false;
                        break;
                    case "Target":
                        if (!DoesMatchTarget(device, TargetAddress.ParseXmlValue(attribute.Value)))
                            return false;
                        break;
                    default:
                        throw new NotImplementedException();
                }
            }

            return true;
        }

        /// <summary>
        /// A device without location information never matches; otherwise TargetAddress parses the
        /// text and compares it with the attribute's parsed value.
        /// </summary>
        private static bool DoesMatchTarget(IDevice device, TargetAddress requiredValue)
        {
            var locationInfo = (string)device.Properties[PropertyKeys.DEVPKEY_Device_LocationInfo];
            if (locationInfo == null)
                return false;
            return TargetAddress.ParsePropertyValue(locationInfo).Equals(requiredValue);
        }


        /// <summary>
        /// Maps a rule's class name to setup class GUIDs. StorageController accepts either a SCSI
        /// adapter or a hard disk controller class, and any other name throws.
        /// </summary>
        private static bool DoesMatchClass(IDevice device, string className)
        {
            switch (className)
            {
                case "System":
                    return device.Class.ClassGuid == DeviceClasses.GUID_DEVCLASS_SYSTEM;
                case "StorageController":
                    return (device.Class.ClassGuid == DeviceClasses.GUID_DEVCLASS_SCSIADAPTER) ||
                           (device.Class.ClassGuid == DeviceClasses.GUID_DEVCLASS_HDC);
                case "Disk":
                    return device.Class.ClassGuid == DeviceClasses.GUID_DEVCLASS_DISKDRIVE;
                case "USB":
                    return device.Class.ClassGuid == DeviceClasses.GUID_DEVCLASS_USB;
                default:
                    throw new NotImplementedException();
            }
        }

        private static bool DoesMatchIsInLocalMachineContainer(IDevice device, bool requiredValue)
        {
            return device.IsInLocalMachineContainer() == requiredValue;
        }

        /// <summary>
        /// Takes the first location path beginning with "ACPI" for each device and requires the
        /// device's path to extend the relative device's path. The pattern is then matched against
        /// the remaining suffix. For example, relative "ACPI(_SB_)#ACPI(PCI0)" and device
        /// "ACPI(_SB_)#ACPI(PCI0)#ACPI(RP05)" leave "#ACPI(RP05)" to be matched.
        /// </summary>
        private static bool DoesMatchACPIPath(string pattern, IDevice device, IDevice relativeDevice)
        {
            var relativeACPIPath = relativeDevice.Properties.Value<string[]>(PropertyKeys.DEVPKEY_Device_LocationPaths)?
                                                 .Where(p => p.StartsWith("ACPI"))
                                                 .FirstOrDefault();
            var deviceACPIPath = device.Properties.Value<string[]>(PropertyKeys.DEVPKEY_Device_LocationPaths)?
                                       .Where(p => p.StartsWith("ACPI"))
                                       .FirstOrDefault();

            // If either device lacks an ACPI location path, there is no match.
            if (deviceACPIPath == null || relativeACPIPath == null)
                return false;

            if (!deviceACPIPath.StartsWith(relativeACPIPath))
                return false;

            var patternACPIPath = deviceACPIPath.Substring(relativeACPIPath.Length);

            // IsMatch searches anywhere in the suffix, so a pattern needs ^ and $ to pin down the
            // whole remainder.
            var regex = new Regex(pattern);

            return regex.IsMatch(patternACPIPath);
        }

        /// <summary>
        /// Builds the regex on every call. It is unanchored, so a pattern that matches part of a
        /// single value is enough.
        /// </summary>
        private static bool DoesMatchAny(string pattern, System.Collections.Generic.IEnumerable<string> values)
        {
            var regex = new Regex(pattern);

            return values.Any(hardwareID => regex.IsMatch(hardwareID));
        }
    }
}
