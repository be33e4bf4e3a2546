/*
 * Shared enumerations for domain and system codes: distance units, exception log targets,
 * signature, reason, calendar, control, data, delivery, document, proof-of-delivery, session and
 * ticket kinds. Ten of the sixteen start at 1, leaving 0 unused. The rest start at 0, most of them
 * through a Default member, and PushDemoAction because ActionA takes the implicit 0. Members
 * without an explicit number take the previous value plus one.
 */
#region using

using System;

#endregion

namespace JalteTo.Mobile.Core.Helpers
{
    public static class CoreEnumerations
    {
        #region Enumerations

        public enum DistanceUnit
        {
            Kilometer = 1,
            /// <summary>
            /// Implicitly 2.
            /// </summary>
            Meter
        }

        public enum ExceptionLogLocation
        {
            WebAPI = 1
        }

        public enum InterventionSignatureType
        {
            /// <summary>
            /// No explicit numbers: Default is 0, Customer 1 and Technician 2.
            /// </summary>
            Default,
            Customer,
            Technician
        }

        public enum PushDemoAction
        {
            /// <summary>
            /// Starts at 0, unlike most enumerations here.
            /// </summary>
            ActionA,
            ActionB
        }

        public enum ReasonType
        {
            Delivery = 1,
            /// <summary>
            /// DeliveryDetail becomes 2 and Intervention 3.
            /// </summary>
            DeliveryDetail,
            Intervention
        }

        public enum SystemApplication
        {
            Web_BackEnd = 1,
            /// <summary>
            /// Values continue implicitly: Web_FronEnt is 2 through Mobile_Consumer at 5.
            /// </summary>
            Web_FronEnt,
            Web_Admin,
            Mobile_FieldServices,
            Mobile_Consumer
        }
        
        public enum SystemBECategory
        {
            Organization = 1,
            Individual = 2
        }

        public enum SystemCalendarEventType
        {
            Intervention = 1,
            Delivery = 2
        }

        public enum SystemControlType
        {
            Default             = 0,
            TextBox             = 1,
            NumericBox          = 2,
            CheckBox            = 3,
            DatePicker          = 4,
            TimePicker          = 5,
            ComboBox            = 6,
            LookUp              = 7,
            DetailGrid          = 8,
            Signature           = 9,
            Picture             = 10,

            // A control that is simply a group of controls. It is used to order controls and has no values.
            // You should always use a Group control when the control has a label, but no input declared.
            Group               = 11
        }

        public enum SystemDataType
        {
            Text = 1,
            Integer = 2,
            Numeric = 3,
            Boolean = 4,
            DateTime = 5,
            Date = 6,
            Table = 7
        }

        public enum SystemDeliveryType
        {
            Home_Delivery = 1,
            Click_Collect = 2
        }

        public enum SystemDocumentType
        {
            Default = 0,
            Signature = 1,
            Picture = 2,
            File = 3
        }

        public enum SystemProofOfDeliveryType
        {
            Default = 0,
            /// <summary>
            /// Signature is 1, QrCodeScan 2, Picture 3 and ContactlessSignature 4.
            /// </summary>
            Signature,
            QrCodeScan,
            Picture,
            ContactlessSignature
        }

        public enum SystemSignatureType
        {
            Default = 0,
            Intervention = 1,
            Delivery = 2
        }

        public enum SystemUserSessionStatus
        {
            Login = 1,
            Logout = 2,
            Timeout = 3
        }

        public enum TicketStatus
        {
            Ordered = 1,
            Planned = 2,
            Completed = 3,
            Unsuccessful = 4,
            Failed = 5,
            AwaitingSignature = 6,
            Cancelled = 7,
            /// <summary>
            /// Numbers do not follow the order of progress: InProgress is 8, after Cancelled at 7.
            /// </summary>
            InProgress = 8
        }

        #endregion
    }
}
