/*
 * Runs as a scheduled Quartz job that keeps local user accounts and the remote API in step, in two
 * passes per run. First it pulls users from the API, creates or updates them locally inside one
 * transaction, and reports each user's outcome back; the transaction is committed only if that
 * report is accepted. Then it pushes locally flagged users in a bounded batch and clears the flag
 * on those the API confirms. Both passes first probe the configured API URL and skip their work
 * when it cannot be reached.
 */
using System;
using System.Data.Entity;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using SelraNor.Classes;
using SelraNor.Data;
using SelraNor.Helpers;
using SelraNor.Models;
using SelraNor.Models.ApiModels;
using SelraNor.Services.Impl;
using Quartz;

namespace SelraNor.Helpers
{
    public class SyncUserToServer : IJob
    {
        /// <summary>
        /// The pull runs before the push, so a user just created by the pull is saved with the sync
        /// flag cleared and is not sent back in the same run. Any exception escaping either pass is
        /// logged and swallowed, so the scheduler keeps firing. An exception in the pull also skips
        /// the push for that run.
        /// </summary>
        public async Task Execute(IJobExecutionContext context)
        {
            try
            {
                await GetUsers();
                await PutUsers();
            }
            catch (Exception e)
            {
                LogHelper.API_Exception("SyncUserScheduler: " + e.Message);
            }
        }

        /// <summary>
        /// The API counts as reachable when a request to the configured URL opens without throwing.
        /// Any failure, including a bad or missing URL, yields false, and the response body is
        /// never read.
        /// </summary>
        public static bool CheckForInternetConnection()
        {
            try
            {
                string url = Config.GetString("API", "Url");
                using (var client = new WebClient())
                using (client.OpenRead(url))
                    return true;
            }
            catch
            {
                return false;
            }
        }

        public async Task GetUsers()
        {
            LogHelper.API_WriteLine("GetUser: Attempt to connect to API server.");
            if(CheckForInternetConnection())
            {
                LogHelper.API_WriteLine("GetUser: Getting new data.");
                var apiService = new ApiService();
                var users = await apiService.FetchUser();
                // A null or empty fetch result ends the pass with nothing written.
                if (users != null && users.Count > 0)
                {
                    LogHelper.API_WriteLine("GetUser: New data found, start processing data.");
                    var db = new DBContext();

                    var listItemSuccess = new System.Collections.Generic.List<ApiUserRequestModel>();
                    var listItemFailed = new System.Collections.Generic.List<ApiUserRequestModel>();
                    using (var trans = db.Database.BeginTransaction())
                    {
                        try
                        {
                            foreach (var user in users)
                            {
                                // Matching is by username alone. An existing username is updated
                                // only when the incoming Id equals the local Id, so a missing or
                                // different Id is reported back as a username clash rather than
                                // overwriting another account.
                                var userDb = db.Users.FirstOrDefault(x => x.UserName == user.Username);
                                if (userDb != null)
                                {
                                    if (user.Id != null && user.Id.Value == userDb.Id)
                                    {
                                        // An empty incoming password keeps the stored one, and a
                                        // non-empty one is stored encrypted. Balances, role and
                                        // the sync flag are not touched on update.
                                        userDb.Password = !string.IsNullOrEmpty(user.Password) ? EncryptionHelper.Encrypt(user.Password) : userDb.Password;
                                        userDb.Email = user.Email;
                                        userDb.Name = user.Name;
                                        userDb.Phone = user.Phone;
                                        userDb.Address = user.Address;
                                        userDb.Permissions = user.Permissions;
                                        userDb.Active = user.Active;
                                        userDb.IdentityCard = user.IdentityCard;
                                        // An empty or unparsable birth date clears the stored
                                        // value instead of keeping it.
                                        userDb.BirthDate = !string.IsNullOrEmpty(user.BirthDate) && DateTime.TryParse(user.BirthDate, out var _birthDate) ? _birthDate : null;
                                        userDb.Note = user.Note;
                                        userDb.UpdateAt = DateTime2.Now;
                                        // Each user is saved inside the open transaction, so the
                                        // change can still be rolled back with the rest.
                                        await db.SaveChangesAsync();
                                        LogHelper.API_WriteLine($"GetUser: Updated user info, username: '{user.Username}'.");
                                        listItemSuccess.Add(user);
                                    }
                                    else
                                    {
                                        LogHelper.API_Exception($"GetUser: Failed to add new user, username: '{user.Username}' is already used.");
                                        user.error = "Username đã tồn tại.";
                                        listItemFailed.Add(user);
                                    }
                                }
                                else
                                {
                                    try
                                    {
                                        // A new user without a password is sent to the catch below
                                        // and reported as failed.
                                        if (string.IsNullOrEmpty(user.Password)) throw new Exception();
                                        // New accounts are stored with NeedSync cleared, since
                                        // they came from the API, and are flagged to require a
                                        // password change. Missing balances default to 0.
                                        var newUser = new User()
                                        {
                                            UserName = user.Username,
                                            Password = EncryptionHelper.Encrypt(user.Password),
                                            Email = user.Email,
                                            Name = user.Name,
                                            Phone = user.Phone,
                                            Address = user.Address,
                                            UserRoleId = user.UserRoleId,
                                            Permissions = user.Permissions,
                                            Active = user.Active,
                                            CreateAt = DateTime2.Now,
                                            UpdateAt = DateTime2.Now,
                                            AccountBalance = user.AccountBalance ?? 0,
                                            PromotionBalance = user.PromotionBalance ?? 0,
                                            IdentityCard = user.IdentityCard,
                                            Note = user.Note,
                                            NeedSync = false,
                                            NeedChangePassword = true,
                                        };
                                        db.Users.Add(newUser);
                                        await db.SaveChangesAsync();
                                        LogHelper.API_WriteLine($"GetUser: Added new user, username: '{user.Username}'.");
                                        // The generated local Id is written into the item, so the
                                        // success report tells the API which Id the user received.
                                        user.Id = newUser.Id;
                                        listItemSuccess.Add(user);
                                    }
                                    catch
                                    {
                                        // A user whose save failed leaves the context, so the saves
                                        // that follow do not fail on it too.
                                        foreach (var entry in db.ChangeTracker.Entries<User>().Where(x => x.State == EntityState.Added).ToList())
                                            entry.State = EntityState.Detached;
                                        LogHelper.API_Exception($"GetUser: Failed to add new user, username: '{user.Username}'.");
                                        user.error = "Xảy ra lỗi, không thể tạo user.";
                                        listItemFailed.Add(user);
                                    }
                                }
                            }

                            // Flushes any change still pending before the result report is sent.
                            await db.SaveChangesAsync();
                            LogHelper.API_WriteLine("GetUser: Finish processing data.");

                            LogHelper.API_WriteLine("GetUser: Sending back processed data to API.");
                            // The commit depends on the API accepting this report. A rejected
                            // report rolls back every create and update made in this pass.
                            var fetchStatus = await apiService.FetchUserResult(listItemSuccess, listItemFailed);
                            if (fetchStatus)
                            {
                                LogHelper.API_WriteLine("GetUser: Data has been sent, operation finished.");
                                trans.Commit();
                            }
                            else
                            {
                                LogHelper.API_Exception("GetUser: Getting error while processing data, rolling back.");
                                trans.Rollback();
                            }
                        }
                        catch
                        {
                            // Any other exception, including one thrown by the report call, rolls
                            // back the whole pass.
                            LogHelper.API_Exception("GetUser: Getting error while processing data, rolling back.");
                            trans.Rollback();
                        }
                    }
                }
                else
                {
                    LogHelper.API_WriteLine("GetUser: No data found, operation finished.");
                }
            }
            else
            {
                LogHelper.API_Exception("GetUser: Cannot connect to API server.");
            }
        }

        public async Task PutUsers()
        {
            LogHelper.API_WriteLine("PutUser: Attempt to connect to API server.");
            if (CheckForInternetConnection())
            {
                LogHelper.API_WriteLine("PutUser: Sending data.");
                var apiService = new ApiService();
                using (var db = new DBContext())
                {
                    // The batch size comes from config, and zero or a negative value falls back to
                    // 100. With 250 flagged users and the default, three runs are needed to send
                    // them all.
                    int numberPerSync = Config.GetInt("API", "UsersPerSync");
                    if (numberPerSync <= 0) numberPerSync = 100;
                    // Only users flagged NeedSync are sent, and the flag stays set until the API
                    // confirms the user.
                    var lstUser = db.Users.Where(x => x.NeedSync == true).Take(numberPerSync).ToList();
                    if (lstUser.Count > 0)
                    {
                        LogHelper.API_WriteLine("PutUser: Waiting for response data.");
                        var response = await apiService.SyncUser(lstUser);

                        if (response != null && response.success)
                        {
                            LogHelper.API_WriteLine("PutUser: Processing response data.");
                            using (var trans = db.Database.BeginTransaction())
                            {
                                try
                                {
                                    // Only users listed in the response's success items are
                                    // unflagged; the rest keep NeedSync and are sent again on a
                                    // later run. Ids that are not found locally are ignored.
                                    foreach (var item in response.data.success_items)
                                    {
                                        var user = db.Users.FirstOrDefault(x => x.Id == item.Id);
                                        if (user != null)
                                        {
                                            user.NeedSync = false;
                                            LogHelper.API_WriteLine($"PutUser: Updated user info, username: '{user.UserName}'.");
                                        }
                                    }

                                    await db.SaveChangesAsync();
                                    trans.Commit();
                                    LogHelper.API_WriteLine("PutUser: Processing data finished.");
                                }
                                catch
                                {
                                    LogHelper.API_Exception("PutUser: Getting error while processing data, rolling back.");
                                    trans.Rollback();
                                }
                            }
                        }
                        else
                        {
                            // A null or unsuccessful response leaves every sent user flagged for
                            // the next run.
                            LogHelper.API_WriteLine("PutUser: No data to process, operation finished.");
                        }
                    }
                    else
                    {
                        LogHelper.API_WriteLine("PutUser: No data to send, finishing process.");
                    }
                }
            }
            else
            {
                LogHelper.API_Exception("PutUser: Cannot connect to API server.");
            }
        }
    }
}
