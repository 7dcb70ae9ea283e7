// Stand-in for the app's process-data server API: the token endpoint, app info, device and push
// registration, and the data the app reads (home, alarm lists, alarm details with trend, watch
// lists, parameter details, custom notifications, claims). Every answer is computed from
// ServerState and the plant at the time of the request.
using System.Globalization;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json.Nodes;

namespace ApiServer
{
    public static class ApiEndpoints
    {
        /// <summary>
        /// HttpContext.Items key under which the /api filter stores the authenticated username.
        /// User reads it back, so it holds a value only for requests that passed that filter.
        /// </summary>
        private const string UserKey = "ApiServer.User";
        /// <summary>
        /// Target number of samples per history span. A step is the span divided by this, so
        /// xaxis=Six gives 6 * 3600 / 120 = 180-second steps.
        /// </summary>
        private const int HistoryPoints = 120;

        /// <summary>
        /// xaxis names and their hours. The comparer ignores case, so "six" matches "Six". A name
        /// not listed makes TryReadHistoryRange fail, and the request gets a 400.
        /// </summary>
        private static readonly Dictionary<string, int> _timeFrames = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase)
        {
            { "One", 1 },
            { "Two", 2 },
            { "Six", 6 },
            { "Twelve", 12 },
            { "TwentyFour", 24 },
        };

        /// <summary>
        /// The routes registered before the group ("/", the certificate, the token, the version and
        /// the admin approve route) run without a bearer token. Everything mapped on api passes
        /// through the token filter first.
        /// </summary>
        public static void Map(WebApplication app, ServerState state, X509Certificate2 certificate)
        {
            // CertificateHelper reads the certificate with a GET on the base URL; iOS opens api/certificate.
            app.MapGet("/", () => Results.Text("ApiServer stand-in"));
            // X509ContentType.Cert exports only the public certificate in DER form, with no
            // private key, and it is sent as a download named server.cer.
            app.MapGet("/api/certificate", () => Results.Bytes(certificate.Export(X509ContentType.Cert), "application/pkix-cert", "server.cer"));
            app.MapPost("/connect/token", async (HttpContext context) =>
            {
                return await Token(context, state);
            });
            app.MapGet("/api/version", () => Json(new JsonObject
            {
                ["CurrentVersion"] = state.Settings.Version.CurrentVersion,
                ["MinimumSupportedVersion"] = state.Settings.Version.MinimumSupportedVersion,
                ["GracePeriodValidity"] = state.Settings.Version.GracePeriodValidity,
            }));
            // Outside the /api group, so no token is needed. It hands the phone identifier to
            // ServerState.ApproveDevice and answers 200 with an empty body.
            app.MapPost("/admin/devices/{phoneIdentifier}/approve", (string phoneIdentifier) =>
            {
                state.ApproveDevice(phoneIdentifier);
                return Results.Ok();
            });

            // Every /api request is authenticated here. A missing or unknown bearer token gives
            // 401 before any handler runs. Otherwise the username is stored for User, and the call
            // is logged before the handler is invoked.
            var api = app.MapGroup("/api").AddEndpointFilter(async (context, next) =>
            {
                var user = state.UserForToken(BearerToken(context.HttpContext));
                if (user == null)
                {
                    return Results.Unauthorized();
                }
                context.HttpContext.Items[UserKey] = user;
                // state.Requests is shared by concurrent requests, so it is written under
                // state.Lock. Only authenticated calls get logged, as path plus query string, e.g.
                // "/api/alarmlists/3?x=1".
                lock (state.Lock)
                {
                    state.Requests.Add(context.HttpContext.Request.Path + context.HttpContext.Request.QueryString);
                }
                return await next(context);
            });

            api.MapPost("/Device/RequestDeviceRegistration", async (HttpContext context) =>
            {
                return await RequestDeviceRegistration(context, state);
            });
            api.MapPost("/notifications/RegisterDevice", async (HttpContext context) =>
            {
                return await RegisterDevice(context, state);
            });
            api.MapGet("/home", (HttpContext context) => Home(context, state));
            // The int constraint makes routing reject a non-numeric id with 404, so the handlers
            // always get a parsed id. The same applies to every {id:int} route below.
            api.MapGet("/alarmlists/{id:int}", (HttpContext context, int id) => AlarmList(context, state, id));
            api.MapGet("/alarmlistitems/{id:int}", (HttpContext context, int id) => AlarmDetails(context, state, id, false));
            api.MapGet("/alarmlistitems/{id:int}/customtimespan", (HttpContext context, int id) => AlarmDetails(context, state, id, true));
            api.MapGet("/alarmlistitems/{id:int}/claim", (HttpContext context, int id) => ClaimAlarm(context, state, id, true));
            api.MapGet("/alarmlistitems/{id:int}/unclaim", (HttpContext context, int id) => ClaimAlarm(context, state, id, false));
            api.MapGet("/watchlists/activecustomnotifications", (HttpContext context) => ActiveCustomNotifications(context, state));
            api.MapGet("/watchlists/{id:int}", (HttpContext context, int id) => WatchList(context, state, id));
            api.MapGet("/watchlistitems/{id:int}", (HttpContext context, int id) => WatchItemDetails(context, state, id, false));
            api.MapGet("/watchlistitems/{id:int}/customtimespan", (HttpContext context, int id) => WatchItemDetails(context, state, id, true));
            // The same handler serves reading, claiming and unclaiming. The nullable flag picks
            // the action, and all three answer the notification's current details.
            api.MapGet("/notifications/{id:int}", (HttpContext context, int id) => Notification(context, state, id, null));
            api.MapGet("/notifications/{id:int}/claim", (HttpContext context, int id) => Notification(context, state, id, true));
            api.MapGet("/notifications/{id:int}/unclaim", (HttpContext context, int id) => Notification(context, state, id, false));
        }

        /// <summary>
        /// The scheme is matched ignoring case, and the token is the text after the 7 characters of
        /// "Bearer ", trimmed. "bearer abc " gives "abc". A missing header reads as an empty string
        /// and gives null, as does any other scheme.
        /// </summary>
        public static string BearerToken(HttpContext context)
        {
            var header = context.Request.Headers.Authorization.ToString();
            return header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? header.Substring(7).Trim() : null;
        }

        /// <summary>
        /// Only meaningful inside the /api group, where the filter has set the item. Elsewhere it
        /// would be null.
        /// </summary>
        private static string User(HttpContext context)
        {
            return (string)context.Items[UserKey];
        }

        #region Token and registration

        /// <summary>
        /// Password grant only. The checks run in a fixed order and the first failure wins. A
        /// locked account therefore reports AccountLocked even when the password is wrong, while an
        /// unknown user and a wrong password both report InvalidCredentials. A body that is not a
        /// form reads as empty and fails the grant_type check.
        /// </summary>
        private static async Task<IResult> Token(HttpContext context, ServerState state)
        {
            var form = context.Request.HasFormContentType ? await context.Request.ReadFormAsync() : FormCollection.Empty;
            if (form["grant_type"] != "password")
            {
                return TokenError("unsupported_grant_type", "UnknownError");
            }

            var user = state.FindUser(form["username"]);
            if (user == null)
            {
                return TokenError("invalid_grant", "InvalidCredentials");
            }
            if (user.Locked)
            {
                return TokenError("invalid_grant", "AccountLocked");
            }
            if (user.Password != form["password"])
            {
                return TokenError("invalid_grant", "InvalidCredentials");
            }
            if (user.SystemLicenseInvalid)
            {
                return TokenError("invalid_grant", "SystemLicenseInvalid");
            }
            if (user.LicenceExpired)
            {
                return TokenError("invalid_grant", "LicenseExpired");
            }
            if (user.NoMobileLicenses)
            {
                return TokenError("invalid_grant", "NoMobileLicenses");
            }
            if (!user.IsMobileUser)
            {
                return TokenError("invalid_grant", "NotMobileUser");
            }

            // Users who need no device registration always get Registered. For the others, the
            // status comes from the PhoneIdentifier form field. A device still Unregistered is
            // refused once the user's pending requests reach the limit: with a maximum of 3 and 3
            // pending, the fourth device gets MaxRegistrationRequests. A device that is pending or
            // unregistered under the limit still gets a token and learns its status from the
            // answer.
            var status = DeviceRegistrationStatus.Registered;
            if (user.RequiresDeviceRegistration)
            {
                status = state.GetDeviceStatus(form["PhoneIdentifier"]);
                if (status == DeviceRegistrationStatus.Unregistered
                    && state.PendingCount(user.Username) >= state.Settings.Registration.MaxPendingRegistrations)
                {
                    return TokenError("invalid_grant", "MaxRegistrationRequests");
                }
            }

            // The lifetime is reported as a fixed 3600 seconds, and the registration status is
            // sent as the enum's integer value.
            return Json(new JsonObject
            {
                ["access_token"] = state.IssueToken(user.Username),
                ["token_type"] = "Bearer",
                ["expires_in"] = 3600,
                ["scope"] = "Api",
                ["DeviceRegistrationStatus"] = (int)status,
            });
        }

        /// <summary>
        /// OAuth-style error body with status 400. "error" holds the standard code and
        /// "error_description" the app-specific reason the client inspects.
        /// </summary>
        private static IResult TokenError(string error, string description)
        {
            var body = new JsonObject { ["error"] = error, ["error_description"] = description };
            return Results.Content(body.ToJsonString(), "application/json", statusCode: 400);
        }

        /// <summary>
        /// A body without a PhoneIdentifier is a 400. The username falls back to the token's user
        /// when the body leaves it empty. If ServerState refuses the request, the answer is 400
        /// with the same reason text the token endpoint uses. Otherwise it reports the device's
        /// status as it stands after the request.
        /// </summary>
        private static async Task<IResult> RequestDeviceRegistration(HttpContext context, ServerState state)
        {
            var body = await context.Request.ReadFromJsonAsync<DeviceRegistrationRequest>();
            if (string.IsNullOrEmpty(body?.PhoneIdentifier))
            {
                return Results.BadRequest();
            }

            var username = string.IsNullOrEmpty(body.Username) ? User(context) : body.Username;
            if (!state.RequestRegistration(username, body.PhoneIdentifier, body.PhoneIdentifierType))
            {
                return Results.Content(new JsonObject { ["error"] = "MaxRegistrationRequests" }.ToJsonString(), "application/json", statusCode: 400);
            }
            return Json(new JsonObject { ["DeviceRegistrationStatus"] = (int)state.GetDeviceStatus(body.PhoneIdentifier) });
        }

        private static async Task<IResult> RegisterDevice(HttpContext context, ServerState state)
        {
            var registration = await context.Request.ReadFromJsonAsync<NotificationRegistration>();
            if (registration == null)
            {
                return Results.BadRequest();
            }
            // The username and time the client sent are overwritten, so a registration is always
            // filed under the token's user at the server clock's time.
            registration.Username = User(context);
            registration.Time = state.Clock();
            state.AddNotificationRegistration(registration);
            return Results.Ok();
        }

        /// <summary>
        /// Bound from the JSON body by ReadFromJsonAsync, whose web defaults match property names
        /// without regard to case, so "phoneIdentifier" fills PhoneIdentifier.
        /// </summary>
        private class DeviceRegistrationRequest
        {
            public string Username { get; set; }
            public string PhoneIdentifier { get; set; }
            public string PhoneIdentifierType { get; set; }
        }

        #endregion

        #region Home and lists

        /// <summary>
        /// Builds one summary entity per watch list, followed by one per alarm list, in plant
        /// order. With includeChildrenMetaData=true (any case), each summary also lists its items
        /// or alarms.
        /// </summary>
        private static IResult Home(HttpContext context, ServerState state)
        {
            var plant = state.Plant;
            var withChildren = string.Equals(context.Request.Query["includeChildrenMetaData"], "true", StringComparison.OrdinalIgnoreCase);
            var entities = new JsonArray();

            foreach (var list in plant.WatchLists)
            {
                var items = plant.ItemsOfList(list);
                // alarmCount counts items that have at least one active, unsuppressed alarm, not
                // the alarms themselves. abnormalCount counts items whose status is exactly "Bad".
                // activeCustomNotificationCount adds up the notifications of all the list's items.
                var properties = new JsonObject
                {
                    ["id"] = list.Id,
                    ["name"] = list.Name,
                    ["moduleTagName"] = "",
                    ["itemCount"] = items.Count,
                    ["alarmCount"] = items.Count(x => plant.AlarmsOfItem(x).Any(a => !a.Suppressed && a.IsActive)),
                    ["activeCustomNotificationCount"] = items.Sum(x => plant.NotificationsOfItem(x).Count),
                    ["abnormalCount"] = items.Count(x => x.Status == "Bad"),
                };
                if (withChildren)
                {
                    properties["items"] = new JsonArray(items.Select(x => (JsonNode)new JsonObject
                    {
                        ["moduleTag"] = x.TagName,
                        ["friendlyName"] = x.Name,
                    }).ToArray());
                }
                entities.Add(Entity(properties, "ViewList", "Watch"));
            }

            foreach (var list in plant.AlarmLists)
            {
                var alarms = plant.AlarmsOfList(list);
                var annunciated = alarms.Where(x => !x.Suppressed).ToList();
                // The header fields prefer the first unsuppressed alarm and fall back to the first
                // alarm of any kind. A list holding only suppressed alarms therefore still shows a
                // priority and a tag. Its icon and state come only from unsuppressed alarms, so
                // they stay null.
                var first = annunciated.FirstOrDefault() ?? alarms.FirstOrDefault();
                // activeCount and inactiveCount split the unsuppressed alarms, and suppressedCount
                // covers the rest. With two unsuppressed alarms (one active) and one suppressed,
                // the counts are 1, 1 and 1.
                var properties = new JsonObject
                {
                    ["id"] = list.Id,
                    ["name"] = list.Name,
                    ["priority"] = first?.Priority ?? "",
                    ["moduleTagName"] = first?.ModuleTagName ?? "",
                    ["primaryAlarm"] = first?.PrimaryAlarm ?? "",
                    ["alarmIcon"] = annunciated.FirstOrDefault()?.Icon,
                    ["alarmState"] = annunciated.FirstOrDefault()?.State,
                    ["activeCount"] = annunciated.Count(x => x.IsActive),
                    ["inactiveCount"] = annunciated.Count(x => !x.IsActive),
                    ["suppressedCount"] = alarms.Count(x => x.Suppressed),
                };
                if (withChildren)
                {
                    properties["alarms"] = new JsonArray(alarms.Select(x => (JsonNode)new JsonObject
                    {
                        ["alarmDescription"] = x.AlarmDescription,
                        ["moduleDescription"] = x.ModuleDescription,
                        ["moduleTagName"] = x.ModuleTagName,
                        ["primaryAlarm"] = x.PrimaryAlarm,
                    }).ToArray());
                }
                entities.Add(Entity(properties, "ViewList", "Alarm"));
            }

            return Json(new JsonObject
            {
                ["class"] = Classes("Home"),
                ["properties"] = new JsonObject { ["name"] = "Home" },
                ["entities"] = entities,
            });
        }

        /// <summary>
        /// Unknown list ids give 404. The clock is read once, so every alarm in the answer carries
        /// the same current timestamp.
        /// </summary>
        private static IResult AlarmList(HttpContext context, ServerState state, int id)
        {
            var list = state.Plant.AlarmLists.FirstOrDefault(x => x.Id == id);
            if (list == null)
            {
                return Results.NotFound();
            }

            var now = state.Clock();
            var entities = new JsonArray();
            foreach (var alarm in state.Plant.AlarmsOfList(list))
            {
                entities.Add(Entity(AlarmProperties(state, alarm, User(context), now), "AlarmListItem", AlarmKind(alarm)));
            }

            return Json(new JsonObject
            {
                ["class"] = Classes("AlarmList"),
                ["properties"] = new JsonObject { ["id"] = list.Id, ["name"] = list.Name },
                ["entities"] = entities,
            });
        }

        /// <summary>
        /// Items are numbered from 1 in the order ItemsOfList returns them. The clock is read once
        /// for the whole list.
        /// </summary>
        private static IResult WatchList(HttpContext context, ServerState state, int id)
        {
            var list = state.Plant.WatchLists.FirstOrDefault(x => x.Id == id);
            if (list == null)
            {
                return Results.NotFound();
            }

            var now = state.Clock();
            var entities = new JsonArray();
            var index = 1;
            foreach (var item in state.Plant.ItemsOfList(list))
            {
                entities.Add(WatchListEntity(state, item, index++, now));
            }

            return Json(new JsonObject
            {
                ["class"] = Classes("WatchList"),
                ["properties"] = new JsonObject { ["id"] = list.Id, ["name"] = list.Name, ["moduleDescription"] = list.Description },
                ["entities"] = entities,
            });
        }

        /// <summary>
        /// Looks across every watch item in the plant, whatever its list, and keeps those with at
        /// least one custom notification. They are numbered from 1 and shaped like watch list rows.
        /// </summary>
        private static IResult ActiveCustomNotifications(HttpContext context, ServerState state)
        {
            var now = state.Clock();
            var entities = new JsonArray();
            var index = 1;
            foreach (var item in state.Plant.WatchItems.Where(x => state.Plant.NotificationsOfItem(x).Any()))
            {
                entities.Add(WatchListEntity(state, item, index++, now));
            }

            return Json(new JsonObject
            {
                ["class"] = Classes("WatchList"),
                ["properties"] = new JsonObject { ["name"] = "Active Custom Notifications" },
                ["entities"] = entities,
            });
        }

        /// <summary>
        /// Builds one watch list row. It shows the value of the item's primary role at now,
        /// formatted to the item's decimals, and a short trend tail. The alarm icon and state come
        /// from the item's unsuppressed alarms.
        /// </summary>
        private static JsonObject WatchListEntity(ServerState state, WatchItemDefinition item, int index, DateTime now)
        {
            var role = item.PrimaryRole;
            var alarms = state.Plant.AlarmsOfItem(item).Where(x => !x.Suppressed).ToList();
            // Sorting on IsActive descending puts active alarms first, because true sorts above
            // false. Ties go to the highest PriorityInt. Suppressed alarms were filtered out
            // above, so the row shows no icon when all of the item's alarms are suppressed.
            var shownAlarm = alarms.OrderByDescending(x => x.IsActive).ThenByDescending(x => x.PriorityInt).FirstOrDefault();
            var tailStep = TimeSpan.FromSeconds(5);
            // The tail asks the role's History for the last 100 seconds at 5-second steps, with
            // fromExclusive set.
            var trendTail = new JsonArray(role.History(now.AddSeconds(-100), now, tailStep, fromExclusive: true)
                .Select(x => (JsonNode)new JsonObject { ["value"] = x.Value, ["timestamp"] = Iso(x.Time) })
                .ToArray());

            return Entity(new JsonObject
            {
                ["index"] = index,
                ["id"] = item.Id,
                ["status"] = item.Status,
                ["name"] = item.Name,
                ["tagName"] = item.TagName,
                ["units"] = role.Units,
                ["value"] = Format(role.ValueAt(now), item.DecimalPoint),
                ["decimalPoint"] = item.DecimalPoint,
                ["quality"] = Quality(item),
                ["timestamp"] = Iso(now),
                ["hasActiveAlarm"] = alarms.Any(x => x.IsActive),
                ["hasActiveCustomNotification"] = state.Plant.NotificationsOfItem(item).Any(),
                ["alarmIcon"] = shownAlarm?.Icon,
                ["alarmState"] = shownAlarm?.State,
                ["trendTail"] = trendTail,
                ["parameters"] = new JsonArray(item.Roles.Select(x => (JsonNode)new JsonObject
                {
                    // One path per role, in the form tag name, slash, role, e.g. "FIC-101/PV".
                    ["path"] = item.TagName + "/" + x.Role,
                    ["hierarchyPath"] = item.Hierarchy,
                }).ToArray()),
            }, "WatchListItem");
        }

        #endregion

        #region Details

        /// <summary>
        /// Answers 404 when the alarm is unknown or its watch item cannot be found, and 400 when
        /// the history query is invalid. Only the item's primary role gets history here.
        /// </summary>
        private static IResult AlarmDetails(HttpContext context, ServerState state, int id, bool customTimeSpan)
        {
            var alarm = state.Plant.FindAlarm(id);
            var item = alarm == null ? null : state.Plant.FindWatchItem(alarm.WatchItemId);
            if (item == null)
            {
                return Results.NotFound();
            }

            var now = state.Clock();
            if (!TryReadHistoryRange(context.Request, now, customTimeSpan, out var range))
            {
                return Results.BadRequest();
            }

            var entities = new JsonArray
            {
                Entity(new JsonObject { ["historyData"] = HistoryData(item.PrimaryRole, range) }, "Parameter"),
            };
            // Quality sits at the top level beside properties, not inside them.
            return Json(new JsonObject
            {
                ["class"] = Classes("Alarm", AlarmKind(alarm)),
                ["properties"] = AlarmDetailProperties(state, alarm, item, User(context), now),
                ["entities"] = entities,
                ["quality"] = Quality(item),
            });
        }

        /// <summary>
        /// Changes the claim first, then answers with the alarm's details as a single entity (no
        /// history), so the claimedBy and canUnclaim fields already reflect the change. Both
        /// actions are GET requests.
        /// </summary>
        private static IResult ClaimAlarm(HttpContext context, ServerState state, int id, bool claim)
        {
            var alarm = state.Plant.FindAlarm(id);
            var item = alarm == null ? null : state.Plant.FindWatchItem(alarm.WatchItemId);
            if (item == null)
            {
                return Results.NotFound();
            }

            if (claim)
            {
                state.Claim(state.AlarmClaims, id, User(context));
            }
            else
            {
                state.Unclaim(state.AlarmClaims, id, User(context));
            }

            return Json(Entity(AlarmDetailProperties(state, alarm, item, User(context), state.Clock()), "Alarm", AlarmKind(alarm)));
        }

        /// <summary>
        /// 404 for an unknown item and 400 for an invalid history query. The answer has one
        /// ParameterRole entity per role, each with its own history over the same range.
        /// </summary>
        private static IResult WatchItemDetails(HttpContext context, ServerState state, int id, bool customTimeSpan)
        {
            var item = state.Plant.FindWatchItem(id);
            if (item == null)
            {
                return Results.NotFound();
            }

            var now = state.Clock();
            if (!TryReadHistoryRange(context.Request, now, customTimeSpan, out var range))
            {
                return Results.BadRequest();
            }

            var user = User(context);
            // Unlike the list rows, this lists every alarm of the item, suppressed or not. Alarm
            // times are StartTime minus MinutesAgo, so they are fixed from the server's start and
            // do not move as the clock advances.
            var alarms = new JsonArray(state.Plant.AlarmsOfItem(item).Select(x => (JsonNode)new JsonObject
            {
                ["alarm"] = x.AlarmName,
                ["icon"] = x.Icon,
                ["state"] = x.State,
                ["overlay"] = x.Overlay,
                ["color"] = x.Color,
                [x.Suppressed ? "suppressedTimestamp" : "annunciatedTimestamp"] = Iso(state.StartTime.AddMinutes(-x.MinutesAgo)),
                ["currentDeltaVTime"] = Iso(now),
            }).ToArray());
            var notifications = new JsonArray(state.Plant.NotificationsOfItem(item)
                .Select(x => (JsonNode)NotificationProperties(state, x, user))
                .ToArray());

            var roles = new JsonArray();
            foreach (var role in item.Roles)
            {
                // SP takes PV's scale label: role "SP" gives "PV Scale", and "OUT" gives "OUT
                // Scale".
                roles.Add(Entity(new JsonObject
                {
                    ["role"] = role.Role,
                    ["scaleLabel"] = (role.Role == "SP" ? "PV" : role.Role) + " Scale",
                    ["value"] = Format(role.ValueAt(now), item.DecimalPoint),
                    ["quality"] = Quality(item),
                    ["timestamp"] = Iso(now),
                    ["units"] = role.Units,
                    ["decimalPoint"] = item.DecimalPoint,
                    ["hiScaleValue"] = role.HiScale,
                    ["loScaleValue"] = role.LoScale,
                    ["historyData"] = HistoryData(role, range),
                }, "ParameterRole"));
            }

            return Json(new JsonObject
            {
                ["class"] = Classes("ParameterDetail"),
                ["properties"] = new JsonObject
                {
                    ["id"] = item.Id,
                    ["name"] = item.Name,
                    ["moduleDescription"] = item.Description,
                    ["tagName"] = item.TagName,
                    ["infoSource"] = item.InfoSource,
                    ["hierarchy"] = item.Hierarchy,
                    ["mode"] = item.Mode,
                    ["targetMode"] = item.TargetMode,
                    ["primaryRole"] = item.PrimaryRole.Role,
                    ["primaryUnits"] = item.PrimaryRole.Units,
                    ["primaryHiScaleValue"] = item.PrimaryRole.HiScale,
                    ["primaryLoScaleValue"] = item.PrimaryRole.LoScale,
                    ["primaryDecimalPoint"] = item.DecimalPoint,
                    ["conditions"] = new JsonArray(item.Conditions.Select(x => (JsonNode)x).ToArray()),
                    ["activeCustomNotifications"] = notifications,
                    ["alarms"] = alarms,
                },
                ["entities"] = roles,
            });
        }

        /// <summary>
        /// claim: null reads, true claims, false unclaims; all answer the notification's details.
        /// </summary>
        private static IResult Notification(HttpContext context, ServerState state, int id, bool? claim)
        {
            // Unknown ids give 404 for all three actions, before any claim is touched.
            var notification = state.Plant.FindNotification(id);
            if (notification == null)
            {
                return Results.NotFound();
            }

            if (claim == true)
            {
                state.Claim(state.NotificationClaims, id, User(context));
            }
            else if (claim == false)
            {
                state.Unclaim(state.NotificationClaims, id, User(context));
            }

            return Json(Entity(NotificationProperties(state, notification, User(context)), "activeCustomNotifications"));
        }

        /// <summary>
        /// canUnclaim is true only when the notification is claimed by the requesting user, with
        /// the names compared ignoring case. Unclaimed notifications carry null claimedBy and
        /// claimedTime.
        /// </summary>
        private static JsonObject NotificationProperties(ServerState state, CustomNotificationDefinition notification, string user)
        {
            var claim = state.GetClaim(state.NotificationClaims, notification.Id);
            return new JsonObject
            {
                ["id"] = notification.Id,
                ["watchListItemId"] = notification.WatchItemId,
                ["title"] = notification.Title,
                ["transitionTime"] = Iso(state.StartTime.AddMinutes(-notification.MinutesAgo)),
                ["friendlyExpression"] = notification.FriendlyExpression,
                ["notificationMessage"] = notification.NotificationMessage,
                ["claimedBy"] = claim?.User,
                ["claimedTime"] = claim == null ? null : Iso(claim.Time),
                ["canUnclaim"] = IsClaimer(claim, user),
            };
        }

        /// <summary>
        /// Fields shared by alarm list rows and alarm details. A suppressed alarm gets
        /// suppressedTimestamp plus the shelved and out-of-service flags. An annunciated alarm gets
        /// annunciatedTimestamp instead.
        /// </summary>
        private static JsonObject AlarmProperties(ServerState state, AlarmDefinition alarm, string user, DateTime now)
        {
            var claim = state.GetClaim(state.AlarmClaims, alarm.Id);
            var properties = new JsonObject
            {
                ["id"] = alarm.Id,
                ["priority"] = alarm.Priority,
                ["priorityInt"] = alarm.PriorityInt,
                ["state"] = alarm.State,
                ["icon"] = alarm.Icon,
                ["overlay"] = alarm.Overlay,
                ["color"] = alarm.Color,
                ["moduleDescription"] = alarm.ModuleDescription,
                ["moduleTagName"] = alarm.ModuleTagName,
                ["primaryAlarm"] = alarm.PrimaryAlarm,
                ["alarmDescription"] = alarm.AlarmDescription,
                ["funcClassification"] = alarm.FuncClassification,
                [alarm.Suppressed ? "suppressedTimestamp" : "annunciatedTimestamp"] = Iso(state.StartTime.AddMinutes(-alarm.MinutesAgo)),
                ["currentDeltaVTimestamp"] = Iso(now),
                ["claimedBy"] = claim?.User,
                ["claimedTime"] = claim == null ? null : Iso(claim.Time),
                ["canUnclaim"] = IsClaimer(claim, user),
            };
            if (alarm.Suppressed)
            {
                properties["isShelved"] = alarm.IsShelved;
                properties["isOutOfService"] = alarm.IsOutOfService;
            }
            return properties;
        }

        /// <summary>
        /// Adds the watch item's primary-role data and the alarm's guidance on top of the list-row
        /// fields. The suppressed/annunciated split goes on: suppressed alarms get the suppression
        /// reason and unshelve time. Annunciated alarms get response times, with null sent as an
        /// empty string.
        /// </summary>
        private static JsonObject AlarmDetailProperties(ServerState state, AlarmDefinition alarm, WatchItemDefinition item, string user, DateTime now)
        {
            var properties = AlarmProperties(state, alarm, user, now);
            properties["primaryRole"] = item.PrimaryRole.Role;
            properties["primaryUnit"] = item.PrimaryRole.Units;
            properties["primaryDecimalPoint"] = item.DecimalPoint;
            properties["primaryHiScaleValue"] = item.PrimaryRole.HiScale;
            properties["primaryLoScaleValue"] = item.PrimaryRole.LoScale;
            properties["primaryLimitValue"] = alarm.LimitValue;
            properties["consequenceOfInaction"] = alarm.ConsequenceOfInaction;
            properties["recommendedAction"] = alarm.RecommendedAction;
            properties["probableCause"] = alarm.ProbableCause;
            properties["designInformation"] = alarm.DesignInformation;
            properties["alarmName"] = alarm.AlarmName;
            properties["alarmAttribute"] = alarm.AlarmAttribute;
            if (alarm.Suppressed)
            {
                properties["suppressionReason"] = alarm.SuppressionReason;
                properties["timeToUnshelved"] = alarm.TimeToUnshelved;
            }
            else
            {
                properties["timeToRespond"] = alarm.TimeToRespond ?? "";
                properties["timeToRespondText"] = alarm.TimeToRespondText ?? "";
            }
            return properties;
        }

        #endregion

        #region History

        /// <summary>
        /// The history window a request asks for. When Include is false, HistoryData sends an empty
        /// array whatever the other fields hold.
        /// </summary>
        private class HistoryRange
        {
            public bool Include { get; set; }
            public DateTime From { get; set; }
            public DateTime To { get; set; }
            public TimeSpan Step { get; set; }
            public bool FromExclusive { get; set; }
        }

        /// <summary>
        /// customtimespan: startTime/endTime ("yyyy-MM-dd HH:mm:ss+00:00", default the last 24 h),
        /// includeHistoryData (default True). Otherwise xaxis=One|Two|Six|Twelve|TwentyFour,
        /// optionally with timeStamp ("yyyy-MM-dd HH:mm:ss" UTC: only later points), or start/end
        /// as a custom span; with none of them no history is sent.
        /// </summary>
        private static bool TryReadHistoryRange(HttpRequest request, DateTime now, bool customTimeSpan, out HistoryRange range)
        {
            var query = request.Query;
            // To starts at now. Only the custom-span branch changes it, and even then it never
            // goes past now.
            range = new HistoryRange { To = now };
            // A custom span applies on the customtimespan routes (startTime/endTime) and on plain
            // routes whenever a "start" key is present (start/end). An unparseable or missing time
            // falls back to now minus 24 h or to now.
            if (customTimeSpan || query.ContainsKey("start"))
            {
                var start = ParseTime(customTimeSpan ? query["startTime"] : query["start"]) ?? now.AddHours(-24);
                var end = ParseTime(customTimeSpan ? query["endTime"] : query["end"]) ?? now;
                range.Include = !string.Equals(query["includeHistoryData"], "false", StringComparison.OrdinalIgnoreCase);
                range.From = start;
                // The end is capped at now, so no future points are asked for. An end one hour
                // ahead gives To = now.
                range.To = end < now ? end : now;
                // The step comes from the requested, uncapped span, is floored, and is never under
                // 10 seconds. A 24-hour span gives 86400 / 120 = 720 s. A 10-minute span gives 600
                // / 120 = 5 s, raised to 10 s.
                var seconds = Math.Max(10, Math.Floor((end - start).TotalSeconds / HistoryPoints));
                range.Step = TimeSpan.FromSeconds(seconds);
                // A span whose end is not after its start is rejected as a 400, even when
                // includeHistoryData is false.
                return end > start;
            }

            var xaxis = query["xaxis"].ToString();
            var timeStamp = ParseTime(query["timeStamp"]);
            if (string.IsNullOrEmpty(xaxis))
            {
                // Without xaxis, history is sent only when a timeStamp is given. It covers the
                // points after the later of that timeStamp and now minus 24 h, at 30-second steps.
                // Without a timeStamp the request still succeeds, with empty history.
                range.Include = timeStamp.HasValue;
                range.From = timeStamp.HasValue && timeStamp.Value > now.AddHours(-24) ? timeStamp.Value : now.AddHours(-24);
                range.FromExclusive = true;
                range.Step = TimeSpan.FromSeconds(30);
                return true;
            }
            // An xaxis name not in the table makes the request a 400.
            if (!_timeFrames.TryGetValue(xaxis, out var hours))
            {
                return false;
            }

            range.Include = true;
            // Integer arithmetic, exact for every listed frame: One gives 3600 / 120 = 30 s and
            // TwentyFour gives 720 s.
            range.Step = TimeSpan.FromSeconds(hours * 3600 / HistoryPoints);
            range.From = now.AddHours(-hours);
            // A timeStamp inside the window narrows it to the points after that time, so the
            // client receives only newer points, and FromExclusive leaves out the point at the
            // timeStamp itself. A timeStamp before the window start is ignored.
            if (timeStamp.HasValue && timeStamp.Value > range.From)
            {
                range.From = timeStamp.Value;
                range.FromExclusive = true;
            }
            return true;
        }

        /// <summary>
        /// Returns UTC, or null for blank or unparseable text, and callers then apply their
        /// defaults. AssumeUniversal makes text without an offset count as UTC.
        /// </summary>
        private static DateTime? ParseTime(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return null;
            }

            // An offset sent with an unencoded '+' arrives as a space: "2024-01-02 03:04:05 00:00".
            var trimmed = text.Trim();
            // Index 19 is the character right after "yyyy-MM-dd HH:mm:ss". A negative offset keeps
            // its '-' and does not take this path.
            if (trimmed.Length > 19 && trimmed[19] == ' ')
            {
                trimmed = trimmed.Substring(0, 19) + "+" + trimmed.Substring(20);
            }
            if (DateTimeOffset.TryParse(trimmed, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var time))
            {
                return time.UtcDateTime;
            }
            return null;
        }

        /// <summary>
        /// Every point is labelled quality "Normal", even for an item whose status is "Bad".
        /// </summary>
        private static JsonArray HistoryData(RoleDefinition role, HistoryRange range)
        {
            if (!range.Include)
            {
                return new JsonArray();
            }

            return new JsonArray(role.History(range.From, range.To, range.Step, range.FromExclusive)
                .Select(x => (JsonNode)new JsonObject
                {
                    ["value"] = x.Value,
                    ["quality"] = "Normal",
                    ["timestamp"] = Iso(x.Time),
                })
                .ToArray());
        }

        #endregion

        #region JSON helpers

        private static bool IsClaimer(ClaimInfo claim, string user)
        {
            return claim != null && string.Equals(claim.User, user, StringComparison.OrdinalIgnoreCase);
        }

        private static string AlarmKind(AlarmDefinition alarm)
        {
            return alarm.Suppressed ? "Suppressed" : "Annunciated";
        }

        /// <summary>
        /// Only a status of exactly "Bad" maps to "Bad". Every other status, including null, reads
        /// as "Normal".
        /// </summary>
        private static string Quality(WatchItemDefinition item)
        {
            return item.Status == "Bad" ? "Bad" : "Normal";
        }

        private static JsonArray Classes(params string[] classes)
        {
            return new JsonArray(classes.Select(x => (JsonNode)x).ToArray());
        }

        /// <summary>
        /// Wraps properties in the class/properties shape used for every entity. The classes are
        /// given in order, e.g. "AlarmListItem", "Suppressed".
        /// </summary>
        private static JsonObject Entity(JsonObject properties, params string[] classes)
        {
            return new JsonObject { ["class"] = Classes(classes), ["properties"] = properties };
        }

        /// <summary>
        /// The value is written as it stands, with a literal Z and no time zone conversion, so
        /// callers pass UTC times, such as those from state.Clock or ParseTime.
        /// </summary>
        private static string Iso(DateTime utc)
        {
            return utc.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The invariant culture keeps '.' as the decimal separator. 3.14159 with 2 decimals gives
        /// "3.14", and with 0 decimals gives "3".
        /// </summary>
        private static string Format(double value, int decimalPoint)
        {
            return value.ToString("F" + decimalPoint, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Serialises the tree as an application/json body with the default status 200.
        /// </summary>
        public static IResult Json(JsonNode node)
        {
            return Results.Content(node.ToJsonString(), "application/json");
        }

        #endregion
    }
}
