/*
 * Registers how the app's model objects persist to SQLite through the Catnap flexible mapping API.
 * FlexibleMappings.Run first sets the SQLite column type text for several CLR types, then chains
 * fluent entity registrations for users, run sheets, proof-of-delivery records and images.
 * ScheduledEventMappings.Run registers calendar events separately and sets no column types, so it
 * relies on whatever type table is already in place.
 */
using System;
using System.Collections.Generic;
using Catnap.Data;
using au.com.pelreza.mobile.runsheetmanagement;
using Catnap.Sqlite;

using Catnap.Flexible;
using Catnap.Mapping;
using UICalendar.DataAccessLayer.Model;
using UICalendar.BusinessLayer;
using ZalraVan.Core.MT;
namespace ZalraVan.DataLayer
{
    public static class DomainMapping
    {


        public static class FlexibleMappings
        {
            public static void Run()
            {
                // The per-dialect table is keyed by CLR type and assigned by index, so repeated
                // runs overwrite entries instead of adding them. Text is used for DateTime and
                // Guid, and INTEGER for bool, byte and long.
                ColumnType.DataSpecific[DataSpecificNames.Sqlite][typeof(string)] = "TEXT";
                ColumnType.DataSpecific[DataSpecificNames.Sqlite][typeof(char)] = "TEXT";
                // Properties of type PrimayKeyType get an ascending integer primary key column
                // that must be non-null.
                ColumnType.DataSpecific[DataSpecificNames.Sqlite][typeof(PrimayKeyType)] = "INTEGER NOT NULL PRIMARY KEY ASC";
                ColumnType.DataSpecific[DataSpecificNames.Sqlite][typeof(byte)] = "INTEGER";
                ColumnType.DataSpecific[DataSpecificNames.Sqlite][typeof(long)] = "INTEGER";
                ColumnType.DataSpecific[DataSpecificNames.Sqlite][typeof(bool)] = "INTEGER";
                ColumnType.DataSpecific[DataSpecificNames.Sqlite][typeof(double)] = "REAL";
                ColumnType.DataSpecific[DataSpecificNames.Sqlite][typeof(DateTime)] = "TEXT";
                ColumnType.DataSpecific[DataSpecificNames.Sqlite][typeof(Guid)] = "TEXT";

         



                // User has no explicit id or property maps here; its column names come from the
                // lower-case-with-underscores naming strategy.
                Mappings
                    .Entity<User>(e =>
                    {
                        e.Table("Users");

                        e.ColumnNames(NamingStrategy.LowerCaseWithUnderscores);

                        e.Map(map => map.CascadeDeletes(true));

                    })

                    #region RunSheet
                    .Entity<RunSheet>(e => {

                        e.Table("RunSheets");

                        // RunSheetId is the identity, read and written through the property; the
                        // empty IsId lambda keeps default id settings.
                        e.Map(
                              x => x.RunSheetId
                        ).IsId(x => { }).Access(Access.Property);

                        e.Map(x => x.RunNumber);

                        e.Map(x => x.Guid);

                        e.Map(x => x.Status);

                        e.Map(x => x.LastModified);


                        // Dockets rows are saved and deleted together with their run sheet, are
                        // linked back by a RunSheet_Id column, and are loaded eagerly with it.
                        e.Map(x => x.Dockets).List(
                            list => list.CascadeDeletes(true)
                                        .CascadeSaves(true)
                                        .ParentIdColumn("RunSheet_Id")
                                        .Lazy(false)
                        );

                    })
                    #endregion

                    #region POP
                    .Entity<POP>(e =>
                    {

                        e.Table("POPS");





                        // PopId is the identity, accessed through the property like the other
                        // entities' ids.
                        e.Map(
                              x => x.PopId
                        ).IsId(x => { }).Access(Access.Property);

                        e.Map(x => x.ReceiverName);
                        e.Map(x => x.TimeStamp);

                        e.Map(x => x.Poduid);

                        e.Map(x => x.Type);

                        e.Map(x => x.ImageType);

                        // ImageId is a plain column named Image_Id, not a mapped list, so saving
                        // or deleting a POP does not cascade to its image row.
                        e.Map(x => x.ImageId).Column("Image_Id");

                        e.Map(x=>x.SavedOnServer);
                    })
                    #endregion

                    #region UploadImage

                    .Entity<Base64Image>(e =>
                    {

                        e.Table("Images");





                        e.Map(
                              x => x.ImageId
                        ).IsId(x => { }).Access(Access.Property);

                        // The Image property lands in a column named Base64Image rather than a
                        // default name.
                        e.Map(x => x.Image).Column("Base64Image");
                        e.Map(x => x.SentToServer);
                        e.Map(x => x.FilePath);
                        e.Map(x=>x.AlbumFilePath);
                    })
                    #endregion
                    ;
            


            }

            public class Ad
            {
            }
        }
        #region Calendar
        public class ScheduledEventMappings
        {


            /// <summary>
            /// Registers scheduled calendar events as their own entity, apart from the run sheet
            /// mappings.
            /// </summary>
            public static void Run()
            {
                Mappings

                    #region Schedule Event
                    .Entity<DALScheduledEvent>(e =>
                    {

                        e.Table("ScheduledEvents");





                        // ScheduledEventId is the identity; the remaining event fields map with
                        // default column names.
                        e.Map(
                              x => x.ScheduledEventId
                        ).IsId(x => { }).Access(Access.Property);

                        e.Map(x => x.StartDate);
                        e.Map(x => x.EndDate);

                        e.Map(x => x.AllDay);

                        e.Map(x => x.Title);

                        e.Map(x => x.Location);

                        e.Map(x => x.Description);

                    });
                #endregion
                ;



            }




            #endregion
        }
    }
}
