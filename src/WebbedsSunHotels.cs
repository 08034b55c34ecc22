/*
 * Connects the booking engine to a hotel supplier's query-string API for search, room listing,
 * rate check, booking and cancellation. Each public call loads credentials, builds a GET query,
 * sends it through GetSupplierRS and parses the XML reply into engine types, logging through
 * Audit. Calls chain through Audit XML saved under the trace id: Search saves the search reply,
 * Price reuses it and saves the parsed room list, CheckRates saves the prebook reply and rewrites
 * that room list, and Book reads the prebook code from the saved prebook reply. Instance fields
 * carry the current request, trace id and credentials from a public method to its helpers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using HotelBookingEngine;
using System.Net;
using System.Xml;
using System.IO;
using System.Configuration;
using System.Xml.Serialization;
using Core;
using System.Data;
using System.Threading.Tasks;

namespace HotelSources
{
    /// <summary>
    /// Helpers read _searchRequest, traceid and the credential fields instead of taking parameters,
    /// so each public method assigns them before calling any helper.
    /// </summary>
    public class WebbedsSunHotels : IHotel
    {
        #region HotelSearch
        /// <summary>
        /// Set by Search and Price; GetSearchRQ, GetSearchRS, GetRoomRS and GetInfo read the
        /// request, its cached hotel data and the stay dates from it.
        /// </summary>
        HotelSearchRQ _searchRequest;
        /// <summary>
        /// getCredentials fills the user name and password, and both are written into every query
        /// string; MaskPassword hides the password before anything is logged. The static URL is the
        /// base that search queries are appended to.
        /// </summary>
        public string _userName = string.Empty; public string _password = string.Empty; public static string HotelActionURL = "http://search.fitruums.com/1/PostGet/NonStaticXMLAPI.asmx/";
        /// <summary>
        /// Trace id of the current call; it is part of every Audit key, which is how a later call
        /// finds the replies saved by an earlier one.
        /// </summary>
        string traceid = string.Empty;

        public WebbedsSunHotels()
        {
        }
        /// <summary>
        /// Adds parsed hotel stays to response.HotelStays, keeping any stays already in the list.
        /// Every outcome is written to Audit, and exceptions are caught here, so nothing is thrown
        /// to the caller.
        /// </summary>
        public void Search(HotelSearchRQ pSearchRequest, ref HotelSearchRS response)
        {
            try
            {
                // Without credentials no query is sent; only a failure entry is logged and
                // response is left as it was passed in.
                if (getCredentials(pSearchRequest.AgentSupplierMapping))
                {
                    string strRQ = string.Empty;
                    string searchRS = string.Empty;
                    // Counters passed by ref into GetSearchRS: hotels returned by the supplier and
                    // hotels actually kept, both written to the success log.
                    int SupplierCount = 0;
                    int ParseCount = 0;

                    _searchRequest = pSearchRequest;
                    traceid = _searchRequest.TraceId;
                    // A live search runs when no meal filter is set and nothing is saved yet for
                    // this trace, or whenever a specific hotel is requested. Otherwise, with a
                    // meal filter on a trace already searched, Search_Filter re-parses the saved
                    // reply without a supplier call. Example: a first call with MealType empty
                    // saves RS_ plus the trace id; a second call with a MealType on the same trace
                    // takes the else branch.
                    if ((string.IsNullOrEmpty(_searchRequest.Request.MealType) && !Audit.IsExist("WebbedsSunHotels/Search/RS_" + traceid, "")) || _searchRequest.Request.HotelRef != null)
                    {
                        try
                        {
                            // A comma in the city code means several supplier destinations; each
                            // one is searched by its own call and the results are merged.
                            if (pSearchRequest.Request.HotelCity.WebbedsSunHotelsCode.Contains(","))
                            {
                                string ResponseXml = string.Empty; string RequestXml = string.Empty;

                                // Results collect in a separate response that shares the caller's
                                // Filter object, so meal filter values land on the caller's
                                // response while stays are merged only at the end.
                                HotelSearchRS response_multi = new HotelSearchRS(); response_multi.HotelStays = new List<HotelStay>(); response_multi.Filter = response.Filter;

                                // Each city code gets its own query; the lambda only reads shared
                                // request state until it reaches the locked merge step.
                                Parallel.ForEach(pSearchRequest.Request.HotelCity.WebbedsSunHotelsCode.Split(','), (CityCode) =>
                                {
                                    string strRQ_multi = GetSearchRQ(CityCode);
                                    string searchRS = string.Empty;
                                    if (GetSupplierRS(strRQ_multi, HotelActionURL, ref searchRS))
                                    {
                                        // The lock serializes the appends to the combined request
                                        // and reply text, the ref counters and response_multi,
                                        // because GetSearchRS changes the shared stay list and
                                        // filter.
                                        lock (response_multi.HotelStays)
                                        {
                                            RequestXml += strRQ_multi; ResponseXml += searchRS;
                                            GetSearchRS(searchRS, ref response_multi, ref SupplierCount, ref ParseCount);
                                        }
                                    }
                                    else
                                    {
                                        // A failed city is logged under keys that include its
                                        // code, and the other cities still run.
                                        Audit.SaveXml("WebbedsSunHotels/Search/RQ_" + CityCode + traceid, MaskPassword(strRQ_multi));
                                        Audit.SaveXml("WebbedsSunHotels/Search/RS_" + CityCode + traceid, searchRS);
                                        Audit.Add(traceid, EventType.Search.ToString(), "supplier interation failed", string.Empty, "WebbedsSunHotels", false, MaskPassword(strRQ_multi), searchRS, 0, 0);
                                    }
                                });

                                // The combined logs and the saved reply are written only when at
                                // least one stay was parsed; wrapping all replies in one root
                                // element makes the saved text a single XML document that
                                // Search_Filter and Price can load again.
                                if (response_multi != null && response_multi.HotelStays != null && response_multi.HotelStays.Count > 0)
                                {
                                    Audit.SaveXml("WebbedsSunHotels/Search/RQ_" + traceid, "<HotelRequests>" + MaskPassword(RequestXml) + "</HotelRequests>");
                                    Audit.SaveXml("WebbedsSunHotels/Search/RS_" + traceid, "<HotelResults>" + ResponseXml + "</HotelResults>");
                                    // Concat keeps the stays already in response and appends the
                                    // merged ones after them.
                                    response.HotelStays = response.HotelStays.Concat(response_multi.HotelStays).ToList();
                                    Audit.Add(traceid, EventType.Search.ToString(), "successfull supplier interation", string.Empty, "WebbedsSunHotels", true, "<HotelRequests>" + MaskPassword(RequestXml) + "</HotelRequests>", "<HotelResults>" + ResponseXml + "</HotelResults>", SupplierCount, ParseCount);
                                }
                            }
                            else
                            {
                                // The single-city path only builds and logs its query here;
                                // sending and parsing happen below, where parse errors get their
                                // own log entry.
                                strRQ = GetSearchRQ(); Audit.SaveXml("WebbedsSunHotels/Search/RQ_" + traceid, MaskPassword(strRQ));
                            }
                        }
                        catch (Exception e)
                        {
                            Audit.Add(traceid, EventType.Search.ToString(), "error while generating search request:-" + e.Message, e.ToString(), "WebbedsSunHotels", false, "", "", 0, 0);
                        }

                        // Runs only for a single city code; the multi-city branch has already made
                        // its own calls.
                        if (!pSearchRequest.Request.HotelCity.WebbedsSunHotelsCode.Contains(",") && GetSupplierRS(strRQ, HotelActionURL, ref searchRS))
                        {
                            try
                            {
                                // Saved inside the same root element as the multi-city reply, so
                                // later reads treat both the same way.
                                Audit.SaveXml("WebbedsSunHotels/Search/RS_" + traceid, "<HotelResults>" + searchRS + "</HotelResults>");
                                GetSearchRS(searchRS, ref response, ref SupplierCount, ref ParseCount);
                                Audit.Add(traceid, EventType.Search.ToString(), "successfull supplier interation", string.Empty, "WebbedsSunHotels", true, MaskPassword(strRQ), searchRS, SupplierCount, ParseCount);
                            }
                            catch (Exception e)
                            {
                                Audit.Add(traceid, EventType.Search.ToString(), "exception while parsing response: Exception- " + e.Message, e.ToString(), "WebbedsSunHotels", false, MaskPassword(strRQ), "", 0, 0);
                            }
                        }
                        else
                        {
                            // The comma check keeps multi-city searches, which also reach this
                            // else, from logging a second failure.
                            if (!pSearchRequest.Request.HotelCity.WebbedsSunHotelsCode.Contains(","))
                            {
                                Audit.SaveXml("WebbedsSunHotels/Search/RS_" + traceid, searchRS);
                                Audit.Add(traceid, EventType.Search.ToString(), "supplier interation failed", string.Empty, "WebbedsSunHotels", false, MaskPassword(strRQ), searchRS, 0, 0);
                            }
                        }
                    }
                    else { Search_Filter(ref response); }
                }
                else Audit.Add(traceid, EventType.Search.ToString(), "Credentials Not Found", "", "WebbedsSunHotels", false, "", "", 0, 0);
            }
            catch (Exception ex)
            {
                Audit.Add(traceid, EventType.Search.ToString(), ex.Message, ex.ToString(), "WebbedsSunHotels", false, "", "", 0, 0);
            }
        }

        /// <summary>
        /// Re-parses the reply saved by an earlier Search on this trace; GetSearchRS applies the
        /// current MealType, so only matching meals count toward stays, prices and filter values.
        /// Relies on traceid and _searchRequest already set by Search.
        /// </summary>
        public void Search_Filter(ref HotelSearchRS response)
        {
            try
            {
                string searchRS = string.Empty;
                try
                {
                    int Count = 0; int ParseCount = 0;
                    // An empty saved reply makes the XML load in GetSearchRS fail; that error is
                    // logged there and no stays are added.
                    searchRS = Audit.FetchHotelXml("WebbedsSunHotels/Search/RS_" + traceid, "");
                    GetSearchRS(searchRS, ref response, ref Count, ref ParseCount);
                }
                catch (Exception e)
                {
                    Audit.Add(traceid, EventType.Search.ToString(), "exception while applying mealtype filter: Exception- " + e.Message, e.ToString(), "WebbedsSunHotels", false, Common.Serialize(_searchRequest), "", 0, 0);
                }
            }
            catch (Exception ex)
            {
                Audit.Add(traceid, EventType.Search.ToString(), ex.Message, ex.ToString(), "WebbedsSunHotels", false, "", "", 0, 0);
            }
        }
        #endregion

        #region HotelPrice
        /// <summary>
        /// Returns the serialized room list for one hotel, or an empty string when credentials, the
        /// supplier call or parsing fail. HotelId has the form engineId|supplierHotelId, split that
        /// way in GetRoomRS.
        /// </summary>
        public string Price(HotelSearchRQ pSearchRequest, string HotelId)
        {
            string pRoomVO = string.Empty;
            try
            {
                if (getCredentials(pSearchRequest.AgentSupplierMapping))
                {
                    // strRQ stays empty when the saved reply is reused; its emptiness later tells
                    // whether the reply is fresh.
                    string strRQ = string.Empty; string pSearchRS = string.Empty;
                    _searchRequest = pSearchRequest;
                    traceid = _searchRequest.TraceId;
                    try
                    {
                        // Reuses the saved search reply when there is one; only when it is empty
                        // is a fresh query built, and with EchoToken PRICE GetSearchRQ asks for
                        // just the hotel in the request's HotelRef.
                        pSearchRS = Audit.FetchHotelXml("WebbedsSunHotels/Search/RS_" + traceid, "");
                        if (pSearchRS == string.Empty)
                        {
                            strRQ = GetSearchRQ();
                            Audit.SaveXml("WebbedsSunHotels/Rooms/RQ_" + traceid, MaskPassword(strRQ));
                        }
                    }
                    catch (Exception e)
                    {
                        Audit.Add(traceid, EventType.RoomList.ToString(), "error while generating search request: Exception- " + e.Message, e.ToString(), "WebbedsSunHotels", false, "", "", 0, 0);
                    }
                    // The cached reply short-circuits the condition, so no supplier call is made
                    // when it exists.
                    if (pSearchRS != string.Empty || GetSupplierRS(strRQ, HotelActionURL, ref pSearchRS))
                    {
                        try
                        {
                            // A non-empty strRQ means the reply was just fetched, so it is wrapped
                            // and saved the way Search saves it; a cached reply is already
                            // wrapped.
                            if (!string.IsNullOrEmpty(strRQ))
                            {
                                pSearchRS = "<HotelResults>" + pSearchRS + "</HotelResults>";
                                Audit.SaveXml("WebbedsSunHotels/Search/RS_" + traceid, pSearchRS);
                            }
                            pRoomVO = GetRoomRS(pSearchRS, HotelId);
                            // The parsed room list is saved under a key that CheckRatesRS later
                            // reads and overwrites.
                            Audit.SaveXml("Rooms/ParseRS_" + traceid + "_" + HotelBookingEngine.HotelSource.WebbedSunHotel, pRoomVO);
                            Audit.Add(traceid, EventType.RoomList.ToString(), "successfull supplier interation", string.Empty, "WebbedsSunHotels", true, MaskPassword(strRQ), pSearchRS, 0, 0);
                        }
                        catch (Exception e)
                        {
                            Audit.Add(traceid, EventType.RoomList.ToString(), "exception while parsing response: Exception- " + e.Message, e.ToString(), "WebbedsSunHotels", false, MaskPassword(strRQ), "", 0, 0);
                        }
                    }
                    else Audit.Add(traceid, EventType.RoomList.ToString(), "exception while supplier interation", string.Empty, "WebbedsSunHotels", false, MaskPassword(strRQ), pSearchRS, 0, 0);
                }
                else Audit.Add(traceid, EventType.RoomList.ToString(), "Credentials Not Found", "", "WebbedsSunHotels", false, "", "", 0, 0);
            }
            catch (Exception ex)
            {
                Audit.Add(traceid, EventType.RoomList.ToString(), ex.Message, ex.ToString(), "WebbedsSunHotels", false, "", "", 0, 0);
            }
            return pRoomVO;
        }
        #endregion

        #region WebbedsSunHotels Non Static Search Api Methods
        /// <summary>
        /// Builds the search query path appended to the base search URL. CityCode is used only when
        /// the city holds several comma-separated codes; otherwise the city's single code is sent.
        /// </summary>
        private string GetSearchRQ(string CityCode = "")
        {
            Request request = _searchRequest.Request;
            string strRQ = string.Empty;
            int Adults = 0;
            int Childs = 0;
            string ChildAge = string.Empty;
            #region PaxDetail
            // Totals guests over all rooms: the pax code 10 count of each room goes to adults, and
            // First throws when a room has no such entry; the first pax code 8 entry per room adds
            // its count to children and its Age to the list. Example: rooms with (2 adults, 1
            // child aged 5) and (1 adult) give 3 adults, 1 child and ages 5.
            foreach (var room in request.Rooms)
            {
                Adults += room.GuestCounts.Where(a => a.PaxCode == "10").First().Count;
                var chd = room.GuestCounts.Where(x => x.PaxCode == "8").FirstOrDefault();
                if (chd != null)
                {
                    Childs += chd.Count;
                    ChildAge += (string.IsNullOrEmpty(ChildAge) ? "" : ",") + chd.Age;
                }
            }
            #endregion

            #region Arrival&DepartureDate

            // Dates are written as yyyy-MM-dd; the destination parameter is sent empty and the
            // target comes from destinationID or hotelIDs below.
            strRQ += "Search?userName=" + _userName + "&password=" + _password + "&language=en&currencies=" + _searchRequest.GeneralInfo.RequestedCurrency + "&checkInDate=" + request.StayDateRange.Start.ToString("yyyy-MM-dd") + "&checkOutDate=" + request.StayDateRange.End.ToString("yyyy-MM-dd") + "&";
            strRQ += "numberOfRooms=" + request.Rooms.Count().ToString() + "&destination=&";
            // Price calls (EchoToken PRICE in any case) and requests with a hotel id search by
            // hotel with an empty destinationID. For PRICE the id is the second pipe segment of
            // HotelRef.HotelId, e.g. 77|1234 gives 1234; otherwise it is the city's hotel list
            // with edge commas trimmed, e.g. ,12,34, gives 12,34.
            if (_searchRequest.EchoToken.ToUpper() == "PRICE" || (_searchRequest.Request.HotelRef != null && !string.IsNullOrEmpty(_searchRequest.Request.HotelRef.HotelId)))
                strRQ += "hotelIDs=" + ((_searchRequest.EchoToken.ToUpper() == "PRICE") ? request.HotelRef.HotelId.Split('|')[1] : ((!string.IsNullOrEmpty(_searchRequest.Request.HotelCity.WebbedsSunHotelsHC) ? _searchRequest.Request.HotelCity.WebbedsSunHotelsHC.Trim().TrimStart(',').TrimEnd(',') : ""))) + "&destinationID=";
            else strRQ += "destinationID=" + (_searchRequest.Request.HotelCity.WebbedsSunHotelsCode.Contains(",") ? CityCode : _searchRequest.Request.HotelCity.WebbedsSunHotelsCode) + "&hotelIDs=";
            // The remaining optional filters are sent empty, with infant fixed at 0 and b2c at 0.
            strRQ += "&resortIDs=&accommodationTypes=";
            strRQ += "&numberOfAdults=" + Adults.ToString() + "&numberOfChildren=" + Childs.ToString() + "&";
            if (Childs > 0) strRQ += "childrenAges=" + ChildAge + "&"; else strRQ += "childrenAges=&";
            strRQ += "infant=0&sortBy=&sortOrder=&exactDestinationMatch=&blockSuperdeal=&showTransfer=&mealIds=&showCoordinates=&showReviews=&referencePointLatitude=&referencePointLongitude=&maxDistanceFromReferencePoint=&minStarRating=&maxStarRating=&featureIds=&minPrice=&maxPrice=&themeIds=&excludeSharedRooms=&excludeSharedFacilities=&prioritizedHotelIds=&totalRoomsInBatch=&paymentMethodId=&CustomerCountry=" + _searchRequest.GeneralInfo.ClientNationality + "&b2c=0";
            #endregion
            return strRQ.ToString();
        }

        /// <summary>
        /// Parses a search reply into response.HotelStays, adding the number of supplier hotels to
        /// SupplierCount and each kept hotel to ParseCount. Any error is logged and ends the parse,
        /// leaving stays already added in place.
        /// </summary>
        private void GetSearchRS(string searchRS, ref HotelSearchRS response, ref int SupplierCount, ref int ParseCount)
        {
            try
            {
                // The city's static hotel data is loaded once and kept on the request, so
                // Search_Filter and later parses on the same request reuse it.
                if (_searchRequest.dsHotelData == null)
                {
                    HotelStaticData objStaticData = new HotelStaticData
                    {
                        GTCityId = _searchRequest.Request.HotelCity.GTCityId
                    };

                    _searchRequest.dsHotelData = objStaticData.GetHotelDetailCityWise();
                }
                // Maps each supplier hotel code to its static-data row for fast lookup per hotel.
                var dbCache = new Dictionary<string, DataRow>();
                var table = _searchRequest.dsHotelData.Tables[0];

                var supplierKey = "SunHotels";
                foreach (DataRow dr in table.Rows)
                {
                    var supplierCodesRaw = dr[supplierKey]?.ToString();
                    // Rows with no code in the supplier column are skipped.
                    if (string.IsNullOrWhiteSpace(supplierCodesRaw)) continue;

                    var supplierCodes = supplierCodesRaw
                        .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                        .Select(k => k.Trim())
                        .ToList();

                    foreach (var code in supplierCodes)
                    {
                        // The column may hold comma-separated codes; blanks are dropped and the
                        // first row listing a code wins. Example: row A with 12, 34 and row B with
                        // 34 map both 12 and 34 to A.
                        if (!dbCache.ContainsKey(code)) dbCache[code] = dr; // first win
                    }
                }
                DataSet ds = new DataSet();
                // Namespace declarations are removed so the unprefixed XPath below matches the
                // element names.
                searchRS = searchRS.Replace("xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"", string.Empty).Replace("xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"", string.Empty).Replace("xmlns=\"http://search.fitruums.com/1/\"", string.Empty);
                XmlDocument xmldoc = new XmlDocument { XmlResolver = null };
                xmldoc.LoadXml(searchRS);
                if (!string.IsNullOrEmpty(searchRS))
                {
                    decimal TotalPrice;
                    TotalPrice = default(decimal);
                    string RoomRate = string.Empty;
                    string MealDesc = string.Empty;
                    string BedType = string.Empty;


                    // The descendant path matches hotels under every searchresult element, so a
                    // wrapped multi-city reply parses the same way as a single one.
                    XmlNodeList xList = xmldoc.DocumentElement.SelectNodes("//searchresult/hotels/hotel");
                    SupplierCount += xList.Count;


                    foreach (XmlNode xNode in xList)
                    {
                        HotelStay Hotel = new HotelStay
                        {
                            SourceId = (int)HotelBookingEngine.HotelSource.WebbedSunHotel,
                            BasicPropertyInfo = new BasicPropertyInfoType
                            {
                                HotelCode = xNode.SelectSingleNode("hotel.id").InnerText
                            }
                        };
                        // The shared helper gets the code cache and the supplier column name; the
                        // checks below act on the HotelCode and HotelName it leaves on the hotel.
                        HotelProperty.GetCommonHotelInfo_V1(dbCache, ref response, ref Hotel,supplierKey);

                        // An empty first pipe segment of HotelCode drops the hotel.
                        if (string.IsNullOrEmpty(Hotel.BasicPropertyInfo.HotelCode.Split('|')[0]))
                            continue;

                        // Hotels without a static-data name fall back to the temporary hotel list.
                        if (string.IsNullOrEmpty(Hotel.BasicPropertyInfo.HotelName))
                        {
                            // The list is loaded at most once per parse and reused for every later
                            // hotel that needs it.
                            if (ds == null || ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
                            {
                                HotelStaticData objStaticData = new HotelStaticData(); objStaticData.HotelSource = HotelBookingEngine.HotelSource.WebbedSunHotel;
                                ds = objStaticData.GetTempHotelList();
                            }
                            try
                            {
                                if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                                {
                                    // Single quotes are doubled because DataTable.Select parses
                                    // the string as a filter expression. Lookup errors are
                                    // swallowed so one bad row does not stop the parse.
                                    DataRow dr = ds.Tables[0].Select("HotelCode='" + xNode.SelectSingleNode("hotel.id").InnerText.Replace("'", "''") + "'").FirstOrDefault();
                                    if (dr != null)
                                    {
                                        Hotel.BasicPropertyInfo.HotelName = Convert.ToString(dr["HotelName"]);
                                        if (dr["Address"] != DBNull.Value) Hotel.BasicPropertyInfo.Address = new AddressType { AddressLines = new string[] { Convert.ToString(dr["Address"]) } };
                                        if (dr["Description"] != DBNull.Value) Hotel.BasicPropertyInfo.HotelDescription = Convert.ToString(dr["Description"]);
                                        if (dr["HotelPicture"] != DBNull.Value) Hotel.BasicPropertyInfo.HotelPictures = Convert.ToString(dr["HotelPicture"]);
                                    }
                                }
                            }
                            catch (Exception) { }

                            // Hotels found only through the fallback list get 0 as the engine id
                            // segment; those still without a name are skipped.
                            Hotel.BasicPropertyInfo.HotelCode = "0|" + xNode.SelectSingleNode("hotel.id").InnerText;
                            if (string.IsNullOrEmpty(Hotel.BasicPropertyInfo.HotelName))
                            {
                                continue;
                            }
                        }
                        if (string.IsNullOrEmpty(Hotel.BasicPropertyInfo.HotelName))
                        {
                            continue;
                        }
                        // The accumulators are declared outside the hotel loop, so they are reset
                        // for each hotel.
                        TotalPrice = 0;
                        RoomRate = string.Empty;
                        MealDesc = string.Empty;
                        BedType = string.Empty;

                        DateTime cutDeadline = new DateTime();
                        // Picks the cheapest price over all room types, rooms and meals that pass
                        // the meal filter. TotalPrice 0 means nothing is chosen yet, and a meal
                        // replaces the choice only when strictly cheaper. Example: meals at 150,
                        // 120 and 130 leave 120.
                        foreach (XmlNode xRoomType in xNode.SelectNodes("roomtypes/roomtype"))
                        {
                            foreach (XmlNode xRoom in xRoomType.SelectNodes("rooms/room"))
                            {
                                foreach (XmlNode xMeal in xRoom.SelectNodes("meals/meal"))
                                {
                                    // The supplier meal id is turned into a name by MealInfo and
                                    // then mapped to the engine's board basis, which is the value
                                    // the filter and MealType are compared against.
                                    MealDesc = HotelBookingEngine.MapHotelBoardBasis.GetMappedBoardBasis(MealInfo(xMeal.SelectSingleNode("id").InnerText.ToUpper()).ToUpper());

                                    // MealType may list several upper-case values separated by
                                    // commas; an empty MealType accepts every meal.
                                    if (string.IsNullOrEmpty(_searchRequest.Request.MealType) || _searchRequest.Request.MealType.ToUpper().Split(',').Contains(MealDesc))
                                    {
                                        // Each accepted meal is added once to the response-wide
                                        // filter list and to the hotel's meal list, whether or not
                                        // it turns out cheapest.
                                        if (!response.Filter.Meals.Contains(MealDesc))
                                            response.Filter.Meals += (!string.IsNullOrEmpty(response.Filter.Meals) ? "," : "") + MealDesc;

                                        if (Hotel.BasicPropertyInfo.Meals == null || !Hotel.BasicPropertyInfo.Meals.Contains(MealDesc)) Hotel.BasicPropertyInfo.Meals += (!string.IsNullOrEmpty(Hotel.BasicPropertyInfo.Meals) ? "," : "") + MealDesc;

                                        // The meal's first price element gives its rate; it must
                                        // parse as a decimal for the comparison below.
                                        RoomRate = xMeal.SelectSingleNode("prices/price").InnerText;

                                        if (TotalPrice == 0 || TotalPrice > Convert.ToDecimal(RoomRate))
                                        {
                                            // The cut-off comes from the chosen room's first
                                            // cancellation policy, whose deadline is hours before
                                            // check-in. Example: deadline 48 with check-in at noon
                                            // gives noon two days earlier. Without a deadline the
                                            // cut-off is now.
                                            if (xRoom.SelectSingleNode("cancellation_policies/cancellation_policy/deadline") != null && xRoom.SelectSingleNode("cancellation_policies/cancellation_policy/deadline").InnerText != "")
                                                cutDeadline = _searchRequest.Request.StayDateRange.Start.AddHours(-int.Parse(xRoom.SelectNodes("cancellation_policies/cancellation_policy")[0].SelectSingleNode("deadline").InnerText));
                                            else cutDeadline = System.DateTime.Now;

                                            // BedType is filled from the mapped meal value and
                                            // collected once per hotel.
                                            BedType = HotelBookingEngine.MapHotelBoardBasis.GetMappedBoardBasis(MealDesc);
                                            if (Hotel.BasicPropertyInfo.BedType == null || !Hotel.BasicPropertyInfo.BedType.Contains(BedType)) Hotel.BasicPropertyInfo.BedType += (!string.IsNullOrEmpty(Hotel.BasicPropertyInfo.BedType) ? "," : "") + BedType;

                                            // Stored rounded to two decimals, and later meals are
                                            // compared against this rounded value.
                                            TotalPrice = Math.Round(Convert.ToDecimal(RoomRate), 2);
                                        }
                                    }
                                }
                            }
                        }

                        // Hotels with no accepted priced meal are left out of the response and out
                        // of ParseCount.
                        if (TotalPrice > 0)
                        {
                            if (Hotel.BasicPropertyInfo.BedType == null || !Hotel.BasicPropertyInfo.BedType.Contains(BedType)) Hotel.BasicPropertyInfo.BedType += (!string.IsNullOrEmpty(Hotel.BasicPropertyInfo.BedType) ? "," : "") + BedType;
                            // The policy text comes from the chosen room's cut-off and the agent's
                            // prepayment deadline.
                            Hotel.BasicPropertyInfo.CnxPolicy = HotelBookingEngine.CancelPolicy.getCnxPolicy(cutDeadline, _searchRequest.Agent.PrePaymentDeadline);
                            ParseCount += 1;
                            Hotel.TotalAmount = Math.Round(TotalPrice, 2);
                            response.HotelStays.Add(Hotel);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Audit.Add(traceid, EventType.Search.ToString(), ex.Message, ex.ToString(), "WebbedsSunHotels", false, "", "", 0, 0);
            }
        }

        /// <summary>
        /// Builds the room list for a hotel id of the form engineId|supplierHotelId from a search
        /// reply and returns it serialized. The result is an empty string when the hotel is absent,
        /// has no name, or any step throws; only the first hotel element matching the supplier id
        /// is used.
        /// </summary>
        private string GetRoomRS(string pPriceRS, string hotelId)
        {
            string RS = string.Empty;
            try
            {
                XmlDocument xmldoc = new XmlDocument { XmlResolver = null };
                List<string> roomType = new List<string>();
                List<string> mealType = new List<string>();
                List<RoomsType> lstRoomType = new List<RoomsType>();
                // The room-type catalogue gives names for the supplier's room type ids; it comes
                // from the cache or from a supplier call.
                xmldoc.LoadXml(GetRoomType());
                var arrKey = hotelId.Split('|');
                HotelRoomRS hotelroomrs = new HotelRoomRS();
                XmlDocument searchDocument = new XmlDocument { XmlResolver = null };
                pPriceRS = pPriceRS.Replace("xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"", string.Empty).Replace("xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"", string.Empty).Replace("xmlns=\"http://search.fitruums.com/1/\"", string.Empty);
                searchDocument.LoadXml(pPriceRS.Replace("<?xml version='1.0' encoding='utf-8'?>", "").Replace("xmlns=\"http://parsec.es/hotelapi/OTA2014Compact\"", ""));
                // The response header repeats the request's echo token and the trace id, with the
                // current time as timestamp.
                hotelroomrs.EchoToken = _searchRequest.EchoToken;
                hotelroomrs.TransactionIdentifier = traceid;
                hotelroomrs.TimeStamp = System.DateTime.Now;
                hotelroomrs.SourceId = (int)HotelBookingEngine.HotelSource.WebbedSunHotel;
                BasicAmenity amenity = new BasicAmenity();
                string strOtherAmenities = string.Empty;
                // The single-node check only decides whether any hotel is present before the full
                // list is scanned.
                XmlNode hotel = searchDocument.SelectSingleNode("//searchresult/hotels/hotel");
                if (hotel != null)
                {
                    XmlNodeList hotelnode = searchDocument.SelectNodes("//searchresult/hotels/hotel");
                    foreach (XmlNode xNode in hotelnode)
                    {
                        // Matching uses the second segment of hotelId, e.g. 77|1234 matches
                        // hotel.id 1234.
                        if (xNode.SelectSingleNode("hotel.id").InnerText == arrKey[1])
                        {
                            hotelroomrs.HotelCode = xNode.SelectSingleNode("hotel.id").InnerText;
                            HotelStaticData objStaticData = new HotelStaticData();
                            // Static details are looked up by the engine id segment, and the
                            // result replaces the city data cached on the request.
                            objStaticData.GTHotelId = arrKey[0];
                            _searchRequest.dsHotelData = objStaticData.GetHotelDetailByGTHotelId();
                            if (_searchRequest.dsHotelData != null) HotelProperty.GetHotelData(ref hotelroomrs, _searchRequest.dsHotelData, ref amenity, ref strOtherAmenities);

                            if (string.IsNullOrEmpty(hotelroomrs.HotelName))
                            {
                                // The temporary hotel list supplies the name and details when
                                // static data has no name.
                                DataSet ds = new DataSet();
                                if (ds == null || ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
                                {
                                    HotelStaticData tempHotelData = new HotelStaticData(); tempHotelData.HotelSource = HotelBookingEngine.HotelSource.WebbedSunHotel;
                                    ds = tempHotelData.GetTempHotelList();
                                }
                                try
                                {
                                    DataRow dr = ds.Tables[0].Select("HotelCode='" + arrKey[1].Replace("'", "''") + "'").FirstOrDefault();
                                    if (dr != null)
                                    {
                                        hotelroomrs.HotelName = Convert.ToString(dr["HotelName"]);
                                        if (dr["Address"] != DBNull.Value) hotelroomrs.Address = Convert.ToString(dr["Address"]);
                                        if (dr["Description"] != DBNull.Value) hotelroomrs.HotelDescription = Convert.ToString(dr["Description"]);
                                        if (dr["CheckInTime"] != DBNull.Value) hotelroomrs.CheckInTime = Convert.ToString(dr["CheckInTime"]);
                                        if (dr["CheckOutTime"] != DBNull.Value) hotelroomrs.CheckOutTime = Convert.ToString(dr["CheckOutTime"]);
                                        if (dr["HotelPicture"] != DBNull.Value)
                                        {
                                            // Only one picture is available from the temporary
                                            // list, so Images holds a single entry.
                                            hotelroomrs.Images = new Image[1];
                                            hotelroomrs.Images[0] = new Image();
                                            hotelroomrs.Images[0].Url = Convert.ToString(dr["HotelPicture"]);
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Audit.Add(_searchRequest.TraceId, "GetSearchRS", ex.Message, ex.ToString(), "WebbedsSunHotels", false, "", "", 0, 0);
                                }
                                if (string.IsNullOrEmpty(hotelroomrs.HotelName))
                                {
                                    // Without a name the hotel is skipped; no room list is
                                    // serialized and the empty result is returned.
                                    continue;
                                }
                            }
                            foreach (XmlNode xRoomType in xNode.SelectNodes("roomtypes/roomtype"))
                            {
                                // Room types missing from the catalogue are skipped, so their
                                // rooms never appear in the list.
                                var roomTypeInfo = xmldoc.SelectNodes("//roomTypes/roomType").Cast<XmlNode>().Where(n => n.SelectSingleNode("id").InnerText == xRoomType.SelectSingleNode("roomtype.ID").InnerText).FirstOrDefault();
                                if (roomTypeInfo != null)
                                {
                                    foreach (XmlNode xRoom in xRoomType.SelectNodes("rooms/room"))
                                    {
                                        // One entry is built per room and meal pair, priced at
                                        // that meal's price.
                                        foreach (XmlNode meal in xRoom.SelectNodes("meals/meal"))
                                        {
                                            RoomsType roomtype = new RoomsType();
                                            roomType = new List<string>();
                                            mealType = new List<string>();
                                            roomtype.Status = "CheckRates";
                                            roomtype.CheckCNX = true;
                                            roomtype.CheckRatesMandatory = false;
                                            // Every entry starts as CheckRates status with
                                            // cancellation checking on, so the chosen room goes
                                            // through CheckRates before booking.
                                            roomtype.TotalPrice = Convert.ToDecimal(meal.SelectSingleNode("prices/price").InnerText);
                                            // The same room name and meal name are repeated once
                                            // per requested room, so the combined descriptions
                                            // cover every room. Example: two requested rooms give
                                            // two copies of each.
                                            for (int i = 0; i < _searchRequest.Request.Rooms.Length; i++)
                                            {
                                                roomType.Add(roomTypeInfo.SelectSingleNode("name").InnerText);
                                                mealType.Add(MealInfo(meal.SelectSingleNode("id").InnerText));
                                            }
                                            XmlNode notes = xRoom.SelectSingleNode("notes");
                                            // Supplier notes on the room, when not blank, are
                                            // passed on as extra details.
                                            if (notes != null && notes.InnerText != "") roomtype.AdditionalDetails = notes.InnerText;
                                            roomtype.RoomType = HotelRoomsInfo.GetHotelRoomInfo(roomType);
                                            // Every list entry is the same meal name, so this
                                            // check always holds and FilterMealType is set to the
                                            // mapped board basis in upper case.
                                            if (mealType.All(x => x.Contains(MealInfo(meal.SelectSingleNode("id").InnerText)))) roomtype.FilterMealType = HotelBookingEngine.MapHotelBoardBasis.GetMappedBoardBasis(MealInfo(meal.SelectSingleNode("id").InnerText)).ToUpper();
                                            roomtype.BoardBasis = HotelRoomsInfo.GetHotelRoomInfo(mealType);

                                            // RoomTypeCode is roomId|mealId|price|sourceId|encoded
                                            // info, where the encoded part holds price, currency
                                            // and a deadline date (see GetInfo). CheckRatesRQ and
                                            // GetBookingRQ read the first three segments, and
                                            // CheckRatesRS decodes the last.
                                            roomtype.RoomTypeCode = xRoom.SelectSingleNode("id").InnerText + "|" + meal.SelectSingleNode("id").InnerText + "|" + meal.SelectSingleNode("prices/price").InnerText + "|" + hotelroomrs.SourceId.ToString() + "|" + GetInfo(meal.SelectSingleNode("prices/price").InnerText, meal.SelectSingleNode("prices/price/@currency").InnerText, xRoom.SelectNodes("cancellation_policies/cancellation_policy"));

                                            CancelPenaltiesType cpt = new CancelPenaltiesType();
                                            List<CancelPenaltyType> CancelPenalties = new List<CancelPenaltyType>();
                                            XmlNodeList cancellationpolicylist = xRoom.SelectNodes("cancellation_policies/cancellation_policy");
                                            if (cancellationpolicylist != null && cancellationpolicylist.Count > 0)
                                            {
                                                int count = 0;
                                                foreach (XmlNode policy in cancellationpolicylist)
                                                {
                                                    // Policies with an empty deadline add no penalty.
                                                    if (policy.SelectSingleNode("deadline") != null && policy.SelectSingleNode("deadline").InnerText == "") continue;

                                                    CancelPenaltyType cancelPenalty = new CancelPenaltyType();
                                                    cancelPenalty.AmountPercent = new AmountPercentType();
                                                    cancelPenalty.AmountPercent.BasisType = AmountPercentTypeBasisType.PercentOfStayExclTaxes;
                                                    cancelPenalty.AmountPercent.Percent = Convert.ToInt32(policy["percentage"].InnerText);
                                                    // Each penalty runs from its own deadline to one day
                                                    // before the next policy's deadline, and the last
                                                    // runs until check-in. Example: deadlines 72 and 24
                                                    // hours make the first penalty run from check-in
                                                    // minus 72 hours to check-in minus 48 hours.
                                                    DateTime PenaltyEnd = _searchRequest.Request.StayDateRange.Start;
                                                    DateTime cutDeadline = (_searchRequest.Request.StayDateRange.Start).AddHours(-(Convert.ToInt32(policy["deadline"].InnerText)));
                                                    if (cancellationpolicylist.Count > 0 && count != cancellationpolicylist.Count - 1)
                                                    {
                                                        DateTime NextDeadline = _searchRequest.Request.StayDateRange.Start.AddHours(-(Convert.ToInt32(cancellationpolicylist[count + 1]["deadline"].InnerText)));
                                                        PenaltyEnd = NextDeadline.AddDays(-1);
                                                    }

                                                    // A zero deadline, which makes the cut-off equal to
                                                    // check-in, starts the penalty now instead.
                                                    HotelBookingEngine.CancelPolicy.getCancelPolicyDeadLine(ref cancelPenalty, _searchRequest.Agent, (cutDeadline != _searchRequest.Request.StayDateRange.Start ? (_searchRequest.Request.StayDateRange.Start).AddHours(-(Convert.ToInt32(policy["deadline"].InnerText))) : System.DateTime.Now), PenaltyEnd, traceid, "WebbedsSunHotels", ref CancelPenalties);
                                                    count++;
                                                }
                                            }
                                            // With no usable policy the engine's default policy is
                                            // built from the check-out date.
                                            if (CancelPenalties != null && CancelPenalties.Count > 0)
                                                cpt.CancelPenalties = CancelPenalties.ToArray();
                                            else
                                                HotelBookingEngine.CancelPolicy.getDefaultCancelPolicy(ref cpt, _searchRequest.Request.StayDateRange.End);
                                            // Percentage penalties are then rewritten as fixed
                                            // amounts equal to the room's total price, with the
                                            // percent cleared.
                                            cpt.CancelPenalties.Where(x => x.AmountPercent != null).ToList().ForEach(x => { x.AmountPercent.Amount = roomtype.TotalPrice; x.AmountPercent.Percent = 0; x.AmountPercent.BasisType = AmountPercentTypeBasisType.FixedValue; });

                                            roomtype.CancelPolicies = cpt;

                                            // The summary policy text is derived from the final
                                            // penalties, after the fixed-amount rewrite.
                                            roomtype.CnxPolicy = HotelBookingEngine.CancelPolicy.getCnxPolicy(roomtype.CancelPolicies.CancelPenalties);

                                            roomtype.RoomAmenities = amenity;
                                            roomtype.OtherFacilities = strOtherAmenities;
                                            lstRoomType.Add(roomtype);
                                        }
                                    }
                                }
                            }
                            hotelroomrs.RoomTypes = lstRoomType.ToArray();
                            RS = Common.Serialize(hotelroomrs);
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Audit.Add(traceid, EventType.RoomList.ToString(), ex.Message, ex.ToString(), "WebbedsSunHotels", false, "", "", 0, 0);
            }
            return RS;
        }
        /// <summary>
        /// Prebooks the chosen room and returns the serialized CheckRatesRS. The prebook reply is
        /// saved under the key GetBookingRQ reads for the prebook code, so Book has to run on the
        /// same trace after this call.
        /// </summary>
        public string CheckRates(CheckRatesRQ CheckRatesRequest)
        {
            string responseFromServer = string.Empty; string preBookingRS = string.Empty;traceid = CheckRatesRequest.TraceId;
            try
            {
                if (getCredentials(CheckRatesRequest.AgentSupplierMapping))
                {
                    string strRQ = string.Empty;
                    try
                    {
                        // If building fails, strRQ stays empty and the error is logged before the
                        // call below.
                        strRQ = CheckRatesRQ(CheckRatesRequest);
                        Audit.SaveXml("WebbedsSunHotels/Booking/CheckRates_RQ_" + traceid, MaskPassword(strRQ));
                    }
                    catch (Exception ex)
                    {
                        Audit.Add(traceid, EventType.PreBook.ToString(), "error while generating book request: Exception - " + ex.Message, ex.ToString(), "WebbedsSunHotels", false, "", "", 0, 0);
                    }
                    // Prebook, book and cancel calls go to the booking endpoint rather than the
                    // search base URL.
                    string ActionURL = "http://book.fitruums.com/1/PostGet/Booking.asmx/";
                    if (GetSupplierRS(strRQ, ActionURL, ref preBookingRS))
                    {
                        try
                        {
                            Audit.SaveXml("WebbedsSunHotels/Booking/CheckRates_RS_" + traceid, preBookingRS);
                            // The raw prebook reply is saved before parsing, so it is on hand for
                            // Book even if parsing fails.
                            responseFromServer = CheckRatesRS(preBookingRS, CheckRatesRequest);
                            Audit.Add(traceid, EventType.PreBook.ToString(), "successfully done supplier prebooking", string.Empty, "WebbedsSunHotels", true, MaskPassword(strRQ), preBookingRS, 0, 0);
                        }
                        catch (Exception ex)
                        {
                            Audit.Add(traceid, EventType.PreBook.ToString(), "exception while parsing prebooking response: Exception - " + ex.Message, ex.ToString(), "WebbedsSunHotels", false, MaskPassword(strRQ), "", 0, 0);
                        }
                    }
                    else
                    {
                        // On failure the saved reply is whatever GetSupplierRS returned, such as
                        // its serialized error.
                        Audit.SaveXml("WebbedsSunHotels/Booking/CheckRates_RS_" + traceid, preBookingRS);
                        Audit.Add(traceid, EventType.PreBook.ToString(), "exception while supplier booking interation", string.Empty, "WebbedsSunHotels", false, MaskPassword(strRQ), preBookingRS, 0, 0);
                    }
                }
                else Audit.Add(traceid, EventType.PreBook.ToString(), "Credentials Not Found", "", "WebbedsSunHotels", false, "", "", 0, 0);
            }
            catch (Exception ex)
            {
                responseFromServer = CheckRatesRS(preBookingRS, CheckRatesRequest);
                Audit.Add(traceid, EventType.PreBook.ToString(), ex.Message, ex.ToString(), "WebbedsSunHotels", false, "", "", 0, 0);
            }

            return responseFromServer;
        }

        /// <summary>
        /// Builds the PreBook query from the request's rooms and the RoomTypeCode segments: room id
        /// at 0, meal id at 1 and search price at 2.
        /// </summary>
        private string CheckRatesRQ(CheckRatesRQ CheckRequest)
        {
            string strRQ = string.Empty;
            // Unlike the search query, guest totals here come from each room's TotalAdult and
            // TotalChild.
            int Adults = 0; int Childs = 0; string ChildAge = string.Empty;
            for (int i = 0; i < CheckRequest.Rooms.Length; i++)
            {
                Adults += CheckRequest.Rooms[i].TotalAdult;
                // Children with listed ages contribute those ages; without a list each child is
                // sent with age 3. Example: room one with one child aged 5 and room two with two
                // unlisted children give children=3&childrenAges=5,3,3.
                if (CheckRequest.Rooms[i].TotalChild > 0)
                {
                    Childs += CheckRequest.Rooms[i].TotalChild;
                    if (CheckRequest.Rooms[i].Childs != null && CheckRequest.Rooms[i].Childs.Length != 0)
                    {
                        for (int m = 0; m <= (CheckRequest.Rooms[i].Childs.Length) - 1; m++)
                        {
                            ChildAge = ChildAge + (string.IsNullOrEmpty(ChildAge) ? "" : ",") + CheckRequest.Rooms[i].Childs[m].Age;
                        }
                    }
                    else
                    {
                        for (int m = 0; m <= (CheckRequest.Rooms[i].TotalChild) - 1; m++)
                        {
                            ChildAge = ChildAge + (string.IsNullOrEmpty(ChildAge) ? "" : ",") + "3";
                        }
                    }
                }
            }
            strRQ += "PreBook?userName=" + _userName + "&password=" + _password + "&currency=" + CheckRequest.GeneralInfo.RequestedCurrency + "&language=en&";
            strRQ += "checkInDate=" + CheckRequest.StayDateRange.Start.ToString("yyyy-MM-dd") + "&checkOutDate=" + CheckRequest.StayDateRange.End.ToString("yyyy-MM-dd") + "&";
            strRQ += "roomId=" + CheckRequest.Accommodation.RoomTypeCode.Split('|')[0] + "&";
            strRQ += "rooms=" + CheckRequest.Rooms.Count().ToString() + "&";
            // With no children the ages parameter is sent empty.
            strRQ += "adults=" + Adults.ToString() + "&children=" + (Childs == 0 ? "0&childrenAges=" : Childs.ToString() + "&childrenAges=" + ChildAge) + "&infant=0&";
            strRQ += "mealId=" + CheckRequest.Accommodation.RoomTypeCode.Split('|')[1] + "&CustomerCountry=" + CheckRequest.GeneralInfo.ClientNationality + "&b2c=0&searchPrice=" + CheckRequest.Accommodation.RoomTypeCode.Split('|')[2];
            return strRQ.ToString();
        }

        /// <summary>
        /// Turns a prebook reply into a serialized CheckRatesRS. Status stays Fail unless the reply
        /// has a prebook code and every step finishes; then price, notes, cancellation penalties
        /// and Success are set and the saved room list is updated to match.
        /// </summary>
        private string CheckRatesRS(string PreBookingRS, CheckRatesRQ CheckRatesRequest)
        {
            string responseFromServer = string.Empty;
            try
            {
                XmlDocument XmlDoc = new XmlDocument { XmlResolver = null };
                XmlDoc.LoadXml(PreBookingRS);
                CheckRatesRS response = new CheckRatesRS();
                response.TraceId = traceid;
                // Fail is the starting status, so any early exit still returns a failed response.
                response.Status = HotelBookingEngine.HotelBookingStatus.Fail.ToString();
                SerializeDeserialize<PreBookResult> sd = new SerializeDeserialize<PreBookResult>();
                // The declaration, namespace attributes and nil markers are removed so the plain
                // PreBookResult classes can deserialize the reply; the replaced text has to match
                // the reply exactly to be removed.
                PreBookResult PreBookResult = sd.DeserializeData(PreBookingRS.Replace("<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n", "").Replace(" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns=\"http://book.fitruums.com/1/\"", "").Replace(" xsi:nil=\"true\"", ""));
                if (PreBookResult.PreBookCode != null)
                {
                    try
                    {
                        decimal finalAmt = default(decimal);
                        // Without a Price element the total stays zero.
                        if (PreBookResult.Price != null) finalAmt = Convert.ToDecimal(PreBookResult.Price.Text);
                        // Each note becomes a line ending in <br/> in ImportantInfo.
                        if (PreBookResult.Notes != null && PreBookResult.Notes.Note.Text != null)
                        {
                            foreach (string note in PreBookResult.Notes.Note.Text)
                            {
                                response.ImportantInfo += note + "<br/>";
                            }
                        }
                        string supplierdeadline = string.Empty;
                        CancelPenaltiesType cpt = new CancelPenaltiesType();
                        List<CancelPenaltyType> CancelPenalties = new List<CancelPenaltyType>();
                        List<CancellationPolicy> list = new List<CancellationPolicy>();
                        list = PreBookResult.CancellationPolicies.CancellationPolicy;
                        if (list != null && list.Count > 0)
                        {
                            int count = 0;
                            foreach (var policy in list)
                            {
                                if (policy.Text != null)
                                {
                                    // Policy texts are appended once each, separated by <br/>.
                                    if (response.ImportantInfo == null) response.ImportantInfo += policy.Text;
                                    else if (!response.ImportantInfo.Contains(policy.Text)) response.ImportantInfo += "<br/>" + policy.Text;
                                }
                                // Policies without a deadline contribute text only, not a penalty.
                                if (string.IsNullOrEmpty(policy.Deadline.ToString())) continue;
                                CancelPenaltyType cancelPenalty = new CancelPenaltyType();
                                cancelPenalty.AmountPercent = new AmountPercentType();
                                cancelPenalty.AmountPercent.BasisType = AmountPercentTypeBasisType.PercentOfStayExclTaxes;
                                cancelPenalty.AmountPercent.Percent = Convert.ToInt32(policy.Percentage);

                                // supplierdeadline keeps the first penalty's cut-off, check-in
                                // minus its deadline hours, for the saved room list below.
                                if (string.IsNullOrEmpty(supplierdeadline))
                                    supplierdeadline = (CheckRatesRequest.StayDateRange.Start).AddHours(-(Convert.ToInt32(policy.Deadline))).ToString();

                                // Same windows as in GetRoomRS: each penalty ends a day before the
                                // next deadline, and the last ends at check-in.
                                DateTime PenaltyEnd = CheckRatesRequest.StayDateRange.Start;
                                DateTime cutDeadline = (CheckRatesRequest.StayDateRange.Start).AddHours(-(Convert.ToInt32(policy.Deadline)));
                                if (list.Count > 0 && count != list.Count - 1)
                                {
                                    DateTime NextDeadline = (CheckRatesRequest.StayDateRange.Start).AddHours(-(Convert.ToInt32(list[count + 1].Deadline)));
                                    PenaltyEnd = NextDeadline.AddDays(-1);
                                }

                                HotelBookingEngine.CancelPolicy.getCancelPolicyDeadLine(ref cancelPenalty, CheckRatesRequest.Agent, (cutDeadline != CheckRatesRequest.StayDateRange.Start ? (CheckRatesRequest.StayDateRange.Start).AddHours(-(Convert.ToInt32(policy.Deadline))) : System.DateTime.Now), PenaltyEnd, traceid, "WebbedsSunHotels", ref CancelPenalties);
                                count++;
                            }
                        }

                        // Falls back to the default policy from the check-out date when the reply
                        // has no usable deadline.
                        if (CancelPenalties != null && CancelPenalties.Count > 0)
                            cpt.CancelPenalties = CancelPenalties.ToArray();
                        else
                            HotelBookingEngine.CancelPolicy.getDefaultCancelPolicy(ref cpt, CheckRatesRequest.StayDateRange.End);
                        // Updates the room list saved by Price so later reads see the prebook
                        // terms; failures here are logged without failing the prebook.
                        try
                        {
                            string roomListXml = Audit.FetchHotelXml("Rooms/ParseRS_" + traceid + "_" + HotelBookingEngine.HotelSource.WebbedSunHotel, "");
                            var hotelroomrs = Common.Deserialize<HotelRoomRS>(roomListXml);
                            for (int i = 0; i <= (hotelroomrs.RoomTypes.Count()) - 1; i++)
                            {
                                // The requested code has to match a saved code exactly, so the
                                // room list and the check request must come from the same search.
                                if (CheckRatesRequest.Accommodation.RoomTypeCode == hotelroomrs.RoomTypes[i].RoomTypeCode)
                                {
                                    hotelroomrs.RoomTypes[i].CancelPolicies = cpt;
                                    // The last RoomTypeCode segment decodes to
                                    // price|currency|date, and its first part is the price seen at
                                    // search time; the room price changes only when the prebook
                                    // price differs.
                                    if ((finalAmt != Convert.ToDecimal(HotelBookingEngine.EncryptDecryptData.Decode(CheckRatesRequest.Accommodation.RoomTypeCode.Split('|')[CheckRatesRequest.Accommodation.RoomTypeCode.Split('|').Length - 1]).Split('|')[0])))
                                    {
                                        hotelroomrs.RoomTypes[i].TotalPrice = Math.Round(finalAmt, 2);
                                    }
                                    break;
                                }
                            }
                            // Only the chosen room's code changes: the text supplierdeadline in
                            // its decoded last segment is replaced by the first supplier deadline,
                            // or today's date when there is none, and the segment is encoded
                            // again.
                            hotelroomrs.RoomTypes = hotelroomrs.RoomTypes.Select(c => { c.RoomTypeCode = CheckRatesRequest.Accommodation.RoomTypeCode == c.RoomTypeCode ? c.RoomTypeCode.Replace(c.RoomTypeCode.Split('|')[c.RoomTypeCode.Split('|').Length - 1], HotelBookingEngine.EncryptDecryptData.Encode(HotelBookingEngine.EncryptDecryptData.Decode(c.RoomTypeCode.Split('|')[c.RoomTypeCode.Split('|').Length - 1]).Replace("supplierdeadline", string.IsNullOrEmpty(supplierdeadline) ? System.DateTime.Now.ToString("yyyy-MM-dd") : supplierdeadline))) : c.RoomTypeCode; return c; }).ToArray();
                            // Saved without the UTF-16 declaration under the same key, replacing
                            // the earlier list.
                            Audit.SaveXml("Rooms/ParseRS_" + traceid + "_" + HotelBookingEngine.HotelSource.WebbedSunHotel, Common.Serialize(hotelroomrs).Replace("<?xml version=\"1.0\" encoding=\"utf-16\"?>", ""));
                        }
                        catch (Exception ex)
                        {
                            Audit.Add(traceid, EventType.PreBook.ToString(), ex.Message, ex.ToString(), "WebbedsSunHotels", false, "", "", 0, 0);
                        }
                        // The prebook price, rounded to two decimals, is the response total.
                        response.TotalAmount = Math.Round(finalAmt, 2).ToString();

                        // Percentage penalties become fixed amounts equal to that total, with the
                        // percent cleared, matching what GetRoomRS does with the search price.
                        cpt.CancelPenalties.Where(x => x.AmountPercent != null).ToList().ForEach(x => { x.AmountPercent.Amount = Convert.ToDecimal(response.TotalAmount); x.AmountPercent.Percent = 0; x.AmountPercent.BasisType = AmountPercentTypeBasisType.FixedValue; });

                        response.CancelPolicies = cpt;
                        response.Status = HotelBookingEngine.HotelBookingStatus.Success.ToString();
                    }
                    catch (Exception ex)
                    {
                        response.Status = ex.Message;
                        Audit.Add(traceid, EventType.PreBook.ToString(), ex.Message, ex.ToString(), "WebbedsSunHotels", false, "", "", 0, 0);
                    }
                }
                // Serialized even when no prebook code was found, so the caller gets a response
                // with Fail status.
                responseFromServer = Common.Serialize(response);
            }
            catch (Exception ex)
            {
                // On a load or deserialize error the returned string is the error message itself,
                // not XML.
                responseFromServer = ex.Message;
                Audit.Add(traceid, EventType.PreBook.ToString(), ex.Message, ex.ToString(), "WebbedsSunHotels", false, "", "", 0, 0);
            }

            return responseFromServer;

        }
        #endregion

        #region WebbedsSunHotels Non Static Booking Api Methods

        #region Book  
        /// <summary>
        /// Books the room and returns the serialized HotelBookRS or a serialized error. The
        /// supplier is called only when the query was built, the IsBookingLive setting is 1 and the
        /// call succeeds; in every other case the error is built from the reply text, which is
        /// empty when no call was made.
        /// </summary>
        public string Book(HotelBookRQ BookRequest)
        {
            string response = string.Empty;
            bool Status = false;
            if (getCredentials(BookRequest.AgentSupplierMapping))
            {
                string strbookingRQ = string.Empty;
                string bookingRS = string.Empty;
                traceid = BookRequest.TraceId;
                try
                {
                    strbookingRQ = GetBookingRQ(BookRequest);
                    Audit.SaveXml("WebbedsSunHotels/Booking/RQ_" + traceid, MaskPassword(strbookingRQ));
                }
                catch (Exception e)
                {
                    Audit.HotelBookingLog(traceid, EventType.Book.ToString(), "WebbedsSunHotels Book:- error while generating book request: Exception- " + e.Message, "", "", false);
                }
                string ActionUrl = "http://book.fitruums.com/1/PostGet/Booking.asmx/";

                // Condition order matters: with an empty query or booking off, GetSupplierRS is
                // never reached.
                if (strbookingRQ != string.Empty && ConfigurationManager.AppSettings["IsBookingLive"] == "1" && GetSupplierRS(strbookingRQ, ActionUrl, ref bookingRS))
                {
                    try
                    {
                        response = GetBookingRS(bookingRS, BookRequest, ref Status);
                        // The booking record stores the masked request, the raw reply and the
                        // serialized engine request and response.
                        Audit.InsertBookingDetail(BookRequest.FileBookingId, BookRequest.TraceId, "WebbedsSunHotels", BookRequest.Agent.UserName, Status.ToString(), MaskPassword(strbookingRQ), bookingRS, Common.Serialize(BookRequest), response, "WebbedsSunHotels");
                    }
                    catch (Exception e)
                    {
                        Audit.HotelBookingLog(traceid, EventType.Book.ToString(), "exception while parsing booking response: Exception - " + e.Message, e.ToString() + " | Request:-" + MaskPassword(strbookingRQ), "WebbedsSunHotels", false);
                    }
                }
                else
                {
                    // Also covers IsBookingLive not being 1, so a non-live setup returns an error
                    // response instead of a booking.
                    response = Audit.SerializeError(bookingRS, traceid);
                    Audit.HotelBookingLog(traceid, EventType.Book.ToString(), "exception while supplier booking interation", "Request:-" + MaskPassword(strbookingRQ) + " Response:-" + bookingRS, "WebbedsSunHotels", false);
                }
                // The reply is saved whether or not the booking went through.
                Audit.SaveXml("WebbedsSunHotels/Booking/RS_" + traceid, bookingRS);
                // With IsSaveBookingLogs set to 1, all logs of this trace are copied under the
                // file booking id.
                if (ConfigurationManager.AppSettings["IsSaveBookingLogs"] == "1") Audit.CopyLogsByTraceId(traceid, BookRequest.FileBookingId, "WebbedsSunHotels");

            }
            else Audit.HotelBookingLog(traceid, EventType.Book.ToString(), "Credentials Not Found", "", "WebbedsSunHotels", false);

            return response;
        }

        /// <summary>
        /// Builds the Book query. It needs the prebook reply saved by CheckRates on this trace; a
        /// missing reply or prebook code throws, Book logs it, and the supplier is not called.
        /// </summary>
        private string GetBookingRQ(HotelBookRQ BookRequest)
        {
            int totAdt = 0; int totChd = 0;
            XmlDocument preBookDocument = new XmlDocument { XmlResolver = null };
            preBookDocument.LoadXml(Audit.FetchHotelXml("WebbedsSunHotels/Booking/CheckRates_RS_" + traceid, ""));
            string strbookingRQ;
            // Totals come from TotalAdult and TotalChild, while the named guest fields below come
            // from the Adults and Childs arrays.
            for (int x = 0; x < BookRequest.Rooms.Length; x++)
            {
                totAdt += BookRequest.Rooms[x].TotalAdult;
                if (BookRequest.Rooms[x].TotalChild > 0)
                {
                    totChd += BookRequest.Rooms[x].TotalChild;
                }
            }
            strbookingRQ = string.Empty;
            // Free-text values such as email, reference and remarks go through QueryValue, so
            // spaces, & and = stay inside the value.
            strbookingRQ += "Book?userName=" + _userName + "&password=" + _password + "&currency=" + BookRequest.GeneralInfo.RequestedCurrency + "&language=en&email=" + QueryValue(BookRequest.EmailId) + "&";
            strbookingRQ += "checkInDate=" + BookRequest.StayDateRange.Start.ToString("yyyy-MM-dd") + "&checkOutDate=" + BookRequest.StayDateRange.End.ToString("yyyy-MM-dd") + "&";
            strbookingRQ += "roomId=" + BookRequest.Accommodation.RoomTypeCode.Split('|')[0] + "&rooms=" + BookRequest.Rooms.Length.ToString() + "&";
            strbookingRQ += "adults=" + totAdt.ToString() + "&children=" + totChd.ToString() + "&infant=0&yourRef=" + QueryValue(BookRequest.FileBookingId) + "&specialrequest=" + QueryValue(BookRequest.Remarks) + "&";
            strbookingRQ += "mealId=" + BookRequest.Accommodation.RoomTypeCode.Split('|')[1];
            // Guests are numbered in one sequence across all rooms, e.g. two adults in room one
            // and one in room two become adultGuest1 to adultGuest3.
            int countAdults = 1; int countChilds = 1;
            for (int I = 0; I < BookRequest.Rooms.Length; I++)
            {
                for (int J = 0; J < BookRequest.Rooms[I].Adults.Length; J++)
                {
                    // Names are sent upper-cased and percent-encoded.
                    strbookingRQ += "&adultGuest" + countAdults.ToString() + "FirstName=" + QueryValue(BookRequest.Rooms[I].Adults[J].FirstName.ToUpper()) + "&adultGuest" + countAdults.ToString() + "LastName=" + QueryValue(BookRequest.Rooms[I].Adults[J].LastName.ToUpper());
                    countAdults++;
                }
                if (BookRequest.Rooms[I].Childs != null) {
                    for (int K = 0; K < BookRequest.Rooms[I].Childs.Length; K++)
                    {
                        // Each child also carries its age in a numbered childrenGuestAge field.
                        strbookingRQ += "&childrenGuest" + countChilds.ToString() + "FirstName=" + QueryValue(BookRequest.Rooms[I].Childs[K].FirstName.ToUpper()) + "&childrenGuest" + countChilds.ToString() + "LastName=" + QueryValue(BookRequest.Rooms[I].Childs[K].LastName.ToUpper()) + "&childrenGuestAge" + countChilds.ToString() + "=" + QueryValue(Convert.ToString(BookRequest.Rooms[I].Childs[K].Age));
                        countChilds++;
                    }
                }
            }
            // Adult slots after the total, up to nine, are sent as empty parameters. Example: 3
            // adults leave adultGuest4 to adultGuest9 empty; with nine or more adults no blanks
            // are added.
            for (int i = 1; i <= 9; i++)
            {
                if (i > totAdt)
                    strbookingRQ += "&adultGuest" + i.ToString() + "FirstName=&adultGuest" + i.ToString() + "LastName=";

            }
            // Child slots follow the same rule, including an empty age field.
            for (int i = 1; i <= 9; i++)
            {
                if (i > totChd)
                    strbookingRQ += "&childrenGuest" + i.ToString() + "FirstName=&childrenGuest" + i.ToString() + "LastName=&childrenGuestAge" + i.ToString() + "=";
            }
            // Payment method id 1 is fixed and every card field is sent empty.
            strbookingRQ += "&paymentMethodId=1&creditCardType=&creditCardNumber=&creditCardHolder=&creditCardCVV2=&creditCardExpYear=&creditCardExpMonth=";
            strbookingRQ += "&customerEmail=" + QueryValue(BookRequest.EmailId) + "&invoiceRef=&commissionAmountInHotelCurrency=";
            // Nationality is sent in lower case, and the prebook code is read from
            // preBookResult/PreBookCode in the saved prebook reply.
            strbookingRQ += "&CustomerCountry=" + BookRequest.GeneralInfo.ClientNationality.ToLower() + "&b2c=0&preBookCode=" + preBookDocument.SelectSingleNode("preBookResult/PreBookCode").InnerText;
            return strbookingRQ;
        }

        /// <summary>
        /// Parses the book reply. status becomes true and Status Success only when a
        /// bookResult/booking element exists and every step finishes; the serialized response is
        /// returned even when it stays Fail.
        /// </summary>
        private string GetBookingRS(string BookingRS, HotelBookRQ BookingRQ, ref bool status)
        {
            string response = string.Empty;
            try
            {
                XmlDocument xDoc = new XmlDocument { XmlResolver = null };
                // An empty reply leaves the document empty, so the booking node is null and the
                // response stays Fail.
                if (!string.IsNullOrEmpty(BookingRS)) xDoc.LoadXml(BookingRS.Replace("<?xml version='1.0' encoding='utf-8'?>", "").Replace("xmlns=\"http://parsec.es/hotelapi/OTA2014Compact\"", ""));
                var bookingRS = new HotelBookRS();
                XmlNode xNode = xDoc.SelectSingleNode("bookResult/booking");
                // Fail is set first so any exception below leaves a failed response with the file
                // booking id.
                bookingRS.Status = HotelBookingEngine.HotelBookingStatus.Fail.ToString();
                bookingRS.FileBookingId = BookingRQ.FileBookingId;
                if (xNode != null)
                {
                    try
                    {
                        // The supplier booking number becomes SupplierRef, which CancelBookingRQRS
                        // later sends as bookingID.
                        if (xNode.SelectSingleNode("bookingnumber") != null) bookingRS.SupplierRef = xNode.SelectSingleNode("bookingnumber").InnerText;
                        foreach (XmlNode hotelnote in xNode.SelectNodes("hotelNotes/hotelNote"))
                        {
                            bookingRS.ImportantInfo += hotelnote.SelectSingleNode("text").InnerText + "<br/>";
                        }
                        foreach (XmlNode roomNote in xNode.SelectNodes("roomNotes/roomNote"))
                        {
                            bookingRS.ImportantInfo += roomNote.SelectSingleNode("text").InnerText + "<br/>";
                        }
                        bookingRS.HotelAddress = new AddressType();
                        if (xNode.SelectSingleNode("hotel.address") != null)
                        {
                            bookingRS.HotelAddress.AddressLines = new string[] { xNode.SelectSingleNode("hotel.address").InnerText };
                        }
                        if (xNode.SelectSingleNode("hotel.phone") != null) bookingRS.PhoneNo = xNode.SelectSingleNode("hotel.phone").InnerText;

                        CancelPenaltiesType cpt = new CancelPenaltiesType();
                        List<CancelPenaltyType> CancelPenalties = new List<CancelPenaltyType>();
                        // Each cancellationpolicies element is read as one policy, using its text,
                        // deadline and percentage children.
                        XmlNodeList cancellationpolicylist = xNode.SelectNodes("cancellationpolicies");
                        if (cancellationpolicylist != null && cancellationpolicylist.Count > 0)
                        {
                            int count = 0;
                            foreach (XmlNode policy in cancellationpolicylist)
                            {
                                if (policy.SelectSingleNode("text") != null && (policy.SelectSingleNode("text")).InnerText != null)
                                {
                                    // Texts are appended without a separator, skipping any already
                                    // present.
                                    if (bookingRS.ImportantInfo == null) bookingRS.ImportantInfo += policy.SelectSingleNode("text").InnerText;
                                    else if (!bookingRS.ImportantInfo.Contains(policy.SelectSingleNode("text").InnerText)) bookingRS.ImportantInfo += policy.SelectSingleNode("text").InnerText;
                                }

                                // Penalties use the same deadline windows as GetRoomRS; empty
                                // deadlines are skipped.
                                if (policy.SelectSingleNode("deadline") != null && policy.SelectSingleNode("deadline").InnerText == "") continue;

                                CancelPenaltyType cancelPenalty = new CancelPenaltyType();
                                cancelPenalty.AmountPercent = new AmountPercentType();
                                cancelPenalty.AmountPercent.BasisType = AmountPercentTypeBasisType.PercentOfStayExclTaxes;
                                // Penalties stay as percentages here, unlike the fixed amounts set
                                // in GetRoomRS and CheckRatesRS.
                                cancelPenalty.AmountPercent.Percent = Convert.ToInt32(policy["percentage"].InnerText);
                                DateTime PenaltyEnd = BookingRQ.StayDateRange.Start;
                                DateTime cutDeadline = (BookingRQ.StayDateRange.Start).AddHours(-(Convert.ToInt32(policy["deadline"].InnerText)));
                                if (cancellationpolicylist.Count > 0 && count != cancellationpolicylist.Count - 1)
                                {
                                    DateTime NextDeadline = (BookingRQ.StayDateRange.Start).AddHours(-(Convert.ToInt32(cancellationpolicylist[count + 1]["deadline"].InnerText)));
                                    PenaltyEnd = NextDeadline.AddDays(-1);
                                }

                                HotelBookingEngine.CancelPolicy.getCancelPolicyDeadLine(ref cancelPenalty, BookingRQ.Agent, (cutDeadline != BookingRQ.StayDateRange.Start ? (BookingRQ.StayDateRange.Start).AddHours(-(Convert.ToInt32(policy["deadline"].InnerText))) : System.DateTime.Now), PenaltyEnd, traceid, "WebbedsSunHotels", ref CancelPenalties);
                                count++;
                            }
                        }
                        // Falls back to the default policy from the check-out date when no penalty
                        // was built.
                        if (CancelPenalties != null && CancelPenalties.Count > 0) cpt.CancelPenalties = CancelPenalties.ToArray();
                        else HotelBookingEngine.CancelPolicy.getDefaultCancelPolicy(ref cpt, BookingRQ.StayDateRange.End);
                        bookingRS.CancelPolicies = cpt;
                        status = true;

                        bookingRS.Status = HotelBookingEngine.HotelBookingStatus.Success.ToString();
                    }
                    catch (Exception ex)
                    {
                        Audit.HotelBookingLog(traceid, EventType.Book.ToString(), ex.Message, ex.ToString(), "WebbedsSunHotels", false);
                    }
                }
                response = Common.Serialize(bookingRS);
            }
            catch (Exception ex)
            {
                Audit.HotelBookingLog(traceid, EventType.Book.ToString(), ex.Message, ex.ToString(), "WebbedsSunHotels", false);
            }
            return response;
        }
        #endregion

        #region Cancellation

        /// <summary>
        /// Cancels by supplier booking reference and returns the serialized result, the text No
        /// Reference Found! when the supplier call fails, or an exception message.
        /// </summary>
        public string CancelBookingRQRS(HotelCancelRQRS CancelRequest)
        {
            string response = string.Empty;
            if (getCredentials(CancelRequest.AgentSupplierMapping))
            {
                string responseFromServer = string.Empty; traceid = CancelRequest.TraceId;
                try
                {
                    // The booking reference is percent-encoded before it goes into the query.
                    string postData = "CancelBooking?userName=" + _userName + "&password=" + _password + "&bookingID=" + QueryValue(CancelRequest.SupplierRef) + "&language=en ";
                    Audit.SaveXml("WebbedsSunHotels/Cancel/RQ_" + traceid, MaskPassword(postData));
                    string ActionUrl = "http://book.fitruums.com/1/PostGet/Booking.asmx/";

                    if (GetSupplierRS(postData, ActionUrl, ref responseFromServer))
                    {
                        try
                        {
                            Audit.SaveXml("WebbedsSunHotels/Cancel/RS_" + traceid, responseFromServer);
                            // Logs are copied before parsing, so they are kept even when the reply
                            // cannot be read.
                            if (ConfigurationManager.AppSettings["IsSaveBookingLogs"] == "1") Audit.CopyLogsByTraceId(traceid, CancelRequest.FileBookingId, "WebbedsSunHotels");

                            XmlDocument xmlDoc = new XmlDocument { XmlResolver = null };
                            xmlDoc.LoadXml(responseFromServer.Replace("<?xml version=\"1.0\" encoding=\"utf-8\"?>", "").Replace("xmlns=\"http://parsec.es/hotelapi/OTA2014Compact\"", "").Replace("xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"", "").Replace("xmlns=\"http://book.fitruums.com/1/\"", ""));
                            HotelCancelRQRS cancelrq = new HotelCancelRQRS();
                            cancelrq.CancelStatus = "Fail";
                            // Without a result element CancelStatus stays Fail.
                            XmlNode xNode = xmlDoc.SelectSingleNode("result");
                            if (xNode != null)
                            {
                                // The cancellation fee is rounded to two decimals and returned as
                                // text.
                                cancelrq.CancellationCharge = Math.Round(Convert.ToDecimal(xNode.SelectSingleNode("CancellationPaymentMethod/cancellationfee").InnerText), 2).ToString();
                                cancelrq.CancelId = xNode.SelectSingleNode("Code").InnerText;
                                string cancellationstatus = string.Empty;
                                // Code 1 maps to Confirmed and -1 or -2 to Fail; any other code
                                // leaves CancelStatus empty. The raw code is also returned as
                                // CancelId.
                                switch (xNode.SelectSingleNode("Code").InnerText)
                                {
                                    case "1":
                                        cancellationstatus = StatusCode.Confirmed.ToString();
                                        break;
                                    case "-1":
                                        cancellationstatus = StatusCode.Fail.ToString();
                                        break;
                                    case "-2":
                                        cancellationstatus = StatusCode.Fail.ToString();
                                        break;

                                }
                                cancelrq.CancelStatus = cancellationstatus;
                            }
                            // A parse error skips this line, leaving the returned response empty.
                            response = Core.Common.Serialize(cancelrq);

                        }
                        catch (Exception e)
                        {
                            Audit.Add(traceid, EventType.Cancel.ToString(), e.Message, e.ToString(), "WebbedsSunHotels", false, "", "", 0, 0);
                        }
                    }
                    else
                        return "No Reference Found!";
                }
                catch (Exception ex)
                {
                    response = ex.Message;
                    Audit.Add(traceid, EventType.Cancel.ToString(), ex.Message, ex.ToString(), "WebbedsSunHotels", false, "", "", 0, 0);
                }
            }
            else Audit.Add(traceid, EventType.Cancel.ToString(), "Credentials Not Found", string.Empty, "WebbedsSunHotels", false, "", "", 0, 0);

            return response;
        }
        #endregion
        #endregion WebbedsSunHotels Non Static Booking Api Methods

        /// <summary>
        /// Sends a GET and stores the reply text in pSearchRS. Returns false on a web error, with a
        /// serialized error message as the reply, or when the reply names the supplier's exception
        /// type; true otherwise.
        /// </summary>
        private bool GetSupplierRS(string pRequest, string HotelActionURL, ref string pSearchRS)
        {
            try
            {
                // Queries containing GetStaticHotelsAndRooms are used as full URLs, and all others
                // are appended to the given base; GetRoomType passes a full URL with an empty
                // base.
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(new Uri(pRequest.Contains("GetStaticHotelsAndRooms") ? pRequest : HotelActionURL + pRequest));
                // This sets the protocol for the whole process, not just this request.
                System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                req.ContentType = "text/XML";
                req.Method = "GET";
                // Compression is requested, and only gzip replies are decompressed below.
                req.Headers.Add(HttpRequestHeader.AcceptEncoding, "gzip, deflate");
                using (HttpWebResponse resp = (HttpWebResponse)req.GetResponse())
                {
                    if ((resp.Headers.Get("Content-Encoding") != null) && (resp.Headers.Get("Content-Encoding").ToLower() == "gzip"))
                    {
                        StreamReader sr = new StreamReader(new System.IO.Compression.GZipStream(resp.GetResponseStream(), System.IO.Compression.CompressionMode.Decompress));
                        // Gzip replies lose their declaration and namespace attributes, and
                        // xsi:nil and xsi:type are renamed so they parse without the xsi prefix
                        // being declared.
                        pSearchRS = sr.ReadToEnd().Replace("<?xml version=\"1.0\" encoding=\"utf-8\"?>", "").Replace(" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns=\"http://search.fitruums.com/1/\"", "").Replace("xsi:nil", "namespace").Replace("xsi:type", "namespace").Replace(" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns=\"http://book.fitruums.com/1/\"", "");
                    }
                    else
                    {
                        StreamReader reader = new StreamReader(resp.GetResponseStream());
                        // Uncompressed replies only lose an ISO-8859-1 declaration.
                        pSearchRS = reader.ReadToEnd().Replace("<?xml version=\"1.0\" encoding=\"ISO-8859-1\"?>", "");
                    }
                    // Error replies can arrive with a success status; this text check reports them
                    // as failures.
                    if (pSearchRS.Contains("Fitruums.Framework.Exceptions")) return false;
                }
            }
            catch (WebException ex)
            {
                if (ex.Response != null)
                {
                    using (Stream stream = ex.Response.GetResponseStream())
                    {
                        using (StreamReader sr = new StreamReader(stream))
                        {
                            string s = sr.ReadToEnd();
                        }
                    }
                }
                // The serialized error becomes the reply, so callers log and save it like any
                // other reply.
                pSearchRS = Core.Audit.SerializeError(ex.Message, traceid);
                return false;
            }
            return true;
        }

        #region Helper Method
        /// <summary>
        /// Maps supplier meal ids to names; any unlisted id gives an empty string.
        /// </summary>
        public string MealInfo(string id)
        {
            switch (id)
            {
                case "1":
                    return "Room Only";
                case "3":
                    return "Bed And Breakfast";
                case "4":
                    return "Half Board";
                case "5":
                    return "Full Board";
                case "6":
                    return "All Inclusive";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Returns the room-type catalogue from the shared cache, or fetches it, transforms it and
        /// caches it for 24 hours. On a failed fetch the returned text is the serialized error and
        /// nothing is cached, so the next call fetches again.
        /// </summary>
        private string GetRoomType()
        {
            string response = string.Empty;
            // The cache key is shared by every instance, so one fetch serves all calls until it
            // expires.
            object cached = Core.WCFCache.Current["WBSRoomTypes"];
            if (cached == null)
            {
                if (GetSupplierRS("http://search.fitruums.com/1/PostGet/NonStaticXMLAPI.asmx/GetRoomTypes?userName=" + _userName + "&password=" + _password + "&language=en ", "", ref response))
                {

                    string transformed = TransformRoomTypesXml(response);

                    // Only the transformed text is cached, so cached and fresh results have the
                    // same form.
                    Core.WCFCache.Current.Insert("WBSRoomTypes", transformed, new TimeSpan(24, 0, 0), true);
                    return transformed;
                }
            }
            else {
                response = cached as string;

            }

            return response;
        }

        /// <summary>
        /// Removes the XML declaration and every xmlns attribute on the root element, then writes
        /// the document without indentation.
        /// </summary>
        private string TransformRoomTypesXml(string xml)
        {
            var doc = new XmlDocument { XmlResolver = null };
            doc.LoadXml(xml);

            // The declaration is a processing instruction named xml at document level.
            XmlNode xmlDeclaration = doc.SelectSingleNode("processing-instruction('xml')");
            if (xmlDeclaration != null)
            {
                doc.RemoveChild(xmlDeclaration);
            }

            // The attributes are copied to a list first because removing them from the live
            // collection during the loop would change it while iterating.
            foreach (XmlAttribute attr in doc.DocumentElement.Attributes.Cast<XmlAttribute>().ToList())
            {
                if (attr.Name.StartsWith("xmlns"))
                {
                    doc.DocumentElement.Attributes.Remove(attr);
                }
            }

            using (var writer = new StringWriter())
            using (var xmlTextWriter = new XmlTextWriter(writer)
            {
                Formatting = Formatting.None
            })
            {
                doc.Save(xmlTextWriter);
                return writer.ToString();
            }
        }

        /// <summary>
        /// Fills _userName and _password from the agent's supplier mappings under code WBS and
        /// returns whether they were found.
        /// </summary>
        private bool getCredentials(List<AgentSupplierMapping> AgentSupplierMapping)
        {
            string Id_Password = string.Empty;
            return Credentials.getCredentials(ref AgentSupplierMapping, ref _userName, ref _password, ref Id_Password, traceid, "WBS", true);
        }

        /// <summary>
        /// Encodes price|currency|date for RoomTypeCode. The date is check-in minus the first
        /// policy's deadline hours when that is still in the future, otherwise today. Example:
        /// price 250.00, currency EUR, deadline 48 and check-in a week away give 250.00|EUR and the
        /// date five days from now.
        /// </summary>
        private string GetInfo(string total, string currency, XmlNodeList cancellation)
        {
            string strValue = string.Empty;
            // Prefixing a minus sign to the deadline text turns it into a negative hour offset,
            // e.g. 48 becomes -48.
            if (cancellation.Count > 0 && cancellation[0]["deadline"].InnerText != "" && _searchRequest.Request.StayDateRange.Start.AddHours(Convert.ToDouble("-" + cancellation[0]["deadline"].InnerText)) > DateTime.Now)
                strValue = total + "|" + currency + "|" + _searchRequest.Request.StayDateRange.Start.AddHours(Convert.ToDouble("-" + cancellation[0]["deadline"].InnerText)).ToString("yyyy-MM-dd");
            else
                strValue = total + "|" + currency + "|" + System.DateTime.Now.ToString("yyyy-MM-dd");
            return EncryptDecryptData.Encode(strValue);
        }

        private static string QueryValue(string value)
        {
            // Null or empty becomes empty; anything else is percent-encoded, e.g. A B&C becomes
            // A%20B%26C.
            return string.IsNullOrEmpty(value) ? string.Empty : Uri.EscapeDataString(value);
        }

        private static string MaskPassword(string request)
        {
            if (string.IsNullOrEmpty(request)) return request;
            // Replaces everything from password= up to the next & with ****, e.g.
            // userName=a&password=x1&language=en becomes userName=a&password=****&language=en.
            return System.Text.RegularExpressions.Regex.Replace(request, "password=[^&]*", "password=****");
        }
        #endregion
    }
}
