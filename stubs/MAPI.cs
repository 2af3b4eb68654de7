// Stand-in for the host (CDO's MAPI session over the stand-in Outlook stores), used to run the add-in without Outlook.
using System;
using System.Runtime.InteropServices;
using Outlook;

namespace MAPI
{
    public class Session
    {
        bool loggedOn;

        public void Logon(object ProfileName, object ProfilePassword, object ShowDialog, object NewSession, object ParentWindow, object NoMail, object ProfileInfo)
        {
            loggedOn = true;
        }

        public void Logoff() { loggedOn = false; }

        /// <summary>The item with this EntryID in the store with this StoreID (any store when StoreID is not a string).</summary>
        public object GetMessage(object ID, object StoreID)
        {
            if (!loggedOn) throw new COMException("[Collaboration Data Objects - [MAPI_E_NOT_INITIALIZED(80040605)]]", unchecked((int)0x80040605));
            string id = Convert.ToString(ID), storeId = StoreID as string;
            foreach (Outlook.Application store in Outlook.Application.Stores())
            {
                if (storeId != null && store.StoreId != storeId) continue;
                AppointmentItem item = id == null || id.Length == 0 ? null : store.FindItem(id);
                if (item != null) return new Message(item);
            }
            throw new COMException("[Collaboration Data Objects - [MAPI_E_NOT_FOUND(8004010F)]]", Host.MAPI_E_NOT_FOUND);
        }
    }

    public class Message
    {
        readonly AppointmentItem item;
        internal Message(AppointmentItem item) { this.item = item; }

        /// <summary>Removes the item for good (or, when DeletedItems is true, moves it to Deleted Items); no Outlook item events but the folder's.</summary>
        public void Delete(object DeletedItems)
        {
            if (DeletedItems is bool toDeleted && toDeleted && !((MAPIFolder)item.Parent).IsDeletedItems) item.MoveToDeletedItems();
            else item.RemoveForGood();
        }
    }
}
