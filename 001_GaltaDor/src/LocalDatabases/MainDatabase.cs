/*
 * Defines the per-member local SQLite store. It can only be built while a user is logged in, and
 * it names its file after the member's GUID so each member gets a separate file. It also declares
 * which model tables exist.
 */
using JalteTo.Mobile.Core.Database;
using JalteTo.Mobile.Core.Models;

using System;

using GaltaDor.Models;

namespace GaltaDor.LocalDatabases
{
    public class MainDatabase : BaseLocalDatabase
    {
        public MainDatabase()
        {
            if (!App.SettingsService.IsLoggedIn)
                throw new Exception("Cannot create local database when user is not logged in");
        }

        public override int SchemaVersion => 21;

        public override string DatabaseFileName
        {
            get
            {
                return $"{App.SettingsService.LoyaltyMemberGUID}-MainDatabase.db";
            }
        }

        /// <summary>
        /// The sqlite-net CreateTable call creates a missing table or adds new columns to an
        /// existing one, so this runs on both new and older files; the method reports success
        /// unconditionally.
        /// </summary>
        public override bool CreateOrAlterDatabase(SQLite.SQLiteConnection con)
        {
            con.CreateTable<Vcard>();
            con.CreateTable<VcardAddress>();
            con.CreateTable<VcardPhone>();
            con.CreateTable<VcardLink>();
            con.CreateTable<VcardDocument>();
            con.CreateTable<Contact>();

            con.CreateTable<Media>();
            con.CreateTable<MediaFileMapping>();

            return true;
        }

    }
}
