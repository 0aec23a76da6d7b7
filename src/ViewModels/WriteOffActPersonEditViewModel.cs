/*
 * A dialog view model for editing a WriteOffAct together with the people and dates tied to it. The
 * base class receives the execute type, the item and the view, and LoadProperties is then applied
 * to this instance with the extra properties array. Each field apart from Title reads and writes a
 * ClientOptionManager member, not the WriteOffAct item. As a result the values outlive this dialog
 * and are what the next dialog starts with. None of the setters raise change notifications.
 */
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.DAL.SpecialDocument;
using IS.DaldeNia.Platform.Core.Data.Enum;
using IS.DaldeNia.UI.Common;
using IS.DaldeNia.UI.Common.ViewModels;

namespace IS.DaldeNia.UI.SpecialDocument.ViewModels
{
    public class WriteOffActPersonEditViewModel : AbstractEditViewModel<WriteOffAct, WriteOffActDAO, IEditView>
    {
        public WriteOffActPersonEditViewModel(ExecuteType executeType, WriteOffAct item, IEditView view, object[] properties)
            : base(executeType, item, view)
        {
            // Runs after the base constructor, so base setup is already in place when the passed
            // properties are applied to this object.
            LoadProperties(properties, this);
        }

        /// <summary>
        /// The only value kept in the instance itself; unlike the others it is not forwarded to
        /// ClientOptionManager.
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Requested, Permitted, Released, ResponsiblePerformer and Received each come as a Post
        /// and Name pair. Every one forwards straight to the ClientOptionManager member of the same
        /// name, with no checks or conversion.
        /// </summary>
        public string RequestedPost
        {
            get { return ClientOptionManager.RequestedPost; }
            set { ClientOptionManager.RequestedPost = value; }
        }

        public string RequestedName
        {
            get { return ClientOptionManager.RequestedName; }
            set { ClientOptionManager.RequestedName = value; }
        }

        public string PermittedPost
        {
            get { return ClientOptionManager.PermittedPost; }
            set { ClientOptionManager.PermittedPost = value; }
        }

        public string PermittedName
        {
            get { return ClientOptionManager.PermittedName; }
            set { ClientOptionManager.PermittedName = value; }
        }

        public string ReleasedPost
        {
            get { return ClientOptionManager.ReleasedPost; }
            set { ClientOptionManager.ReleasedPost = value; }
        }

        public string ReleasedName
        {
            get { return ClientOptionManager.ReleasedName; }
            set { ClientOptionManager.ReleasedName = value; }
        }

        public string ResponsiblePerformerPost
        {
            get { return ClientOptionManager.ResponsiblePerformerPost; }
            set { ClientOptionManager.ResponsiblePerformerPost = value; }
        }

        public string ResponsiblePerformerName
        {
            get { return ClientOptionManager.ResponsiblePerformerName; }
            set { ClientOptionManager.ResponsiblePerformerName = value; }
        }

        public string ReceivedPost
        {
            get { return ClientOptionManager.ReceivedPost; }
            set { ClientOptionManager.ReceivedPost = value; }
        }

        public string ReceivedName
        {
            get { return ClientOptionManager.ReceivedName; }
            set { ClientOptionManager.ReceivedName = value; }
        }

        /// <summary>
        /// A single value with no matching Post property, forwarded like the pairs above.
        /// </summary>
        public string InspectorateDirector
        {
            get { return ClientOptionManager.InspectorateDirector; }
            set { ClientOptionManager.InspectorateDirector = value; }
        }

        /// <summary>
        /// The commission is stored as a chief plus a first and a second member, each with a Post
        /// and Name pair in ClientOptionManager.
        /// </summary>
        public string ComissionChiefPost
        {
            get { return ClientOptionManager.ComissionChiefPost; }
            set { ClientOptionManager.ComissionChiefPost = value; }
        }

        public string ComissionChiefName
        {
            get { return ClientOptionManager.ComissionChiefName; }
            set { ClientOptionManager.ComissionChiefName = value; }
        }

        public string ComissionFirstMemberPost
        {
            get { return ClientOptionManager.ComissionFirstMemberPost; }
            set { ClientOptionManager.ComissionFirstMemberPost = value; }
        }

        public string ComissionFirstMemberName
        {
            get { return ClientOptionManager.ComissionFirstMemberName; }
            set { ClientOptionManager.ComissionFirstMemberName = value; }
        }

        public string ComissionSecondMemberPost
        {
            get { return ClientOptionManager.ComissionSecondMemberPost; }
            set { ClientOptionManager.ComissionSecondMemberPost = value; }
        }

        public string ComissionSecondMemberName
        {
            get { return ClientOptionManager.ComissionSecondMemberName; }
            set { ClientOptionManager.ComissionSecondMemberName = value; }
        }

        /// <summary>
        /// The order number is a plain string; nothing here checks its format or whether it is
        /// empty.
        /// </summary>
        public string ComissionEstablismentOrderNumber
        {
            get { return ClientOptionManager.ComissionEstablismentOrderNumber; }
            set { ClientOptionManager.ComissionEstablismentOrderNumber = value; }
        }

        /// <summary>
        /// The property name differs from its backing member: it reads and writes
        /// ClientOptionManager.ComissionEstablismentOrderDate. Bindings must use the name
        /// ComissionEstablishmentDate. Null means no date is set.
        /// </summary>
        public System.DateTime? ComissionEstablishmentDate
        {
            get { return ClientOptionManager.ComissionEstablismentOrderDate; }
            set { ClientOptionManager.ComissionEstablismentOrderDate = value; }
        }

        public string WriteOffResponsiblePerson
        {
            get { return ClientOptionManager.WriteOffResponsiblePerson; }
            set { ClientOptionManager.WriteOffResponsiblePerson = value; }
        }

        /// <summary>
        /// Start and end of the write-off period, both nullable. Nothing here requires the start to
        /// come before the end.
        /// </summary>
        public System.DateTime? WriteOffStartDate
        {
            get { return ClientOptionManager.WriteOffStartDate; }
            set { ClientOptionManager.WriteOffStartDate = value; }
        }

        public System.DateTime? WriteOffEndDate
        {
            get { return ClientOptionManager.WriteOffEndDate; }
            set { ClientOptionManager.WriteOffEndDate = value; }
        }

        /// <summary>
        /// Nullable and stored like the other dates; it is not checked against the write-off
        /// period.
        /// </summary>
        public System.DateTime? LastWorkingDay
        {
            get { return ClientOptionManager.LastWorkingDay; }
            set { ClientOptionManager.LastWorkingDay = value; }
        }
    }
}
