// Stand-in for the hotel supplier's XML API (not the supplier): a small working replacement that answers the back end's
// five calls by path, whatever host the request names, so the back end reaches it as its HTTP proxy.
using System;
using System.IO;
using System.Text;
using System.Xml.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace SupplierApi
{
    public static class SupplierServer
    {
        public static WebApplication Build(string[] args)
        {
            WebApplicationBuilder builder = WebApplication.CreateBuilder(args);
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            builder.Services.AddResponseCompression();
            WebApplication app = builder.Build();
            app.UseResponseCompression();

            Supplier supplier = new Supplier(XDocument.Load(Path.Combine(AppContext.BaseDirectory, "Inventory.xml")).Root);
            // Each route reads its parameters only from the query string, so the back end's calls
            // must be GETs.
            app.MapGet("/1/PostGet/NonStaticXMLAPI.asmx/Search", (HttpRequest request) => Answer(() => supplier.Search(request.Query)));
            app.MapGet("/1/PostGet/NonStaticXMLAPI.asmx/GetRoomTypes", (HttpRequest request) => Answer(() => supplier.GetRoomTypes(request.Query)));
            app.MapGet("/1/PostGet/Booking.asmx/PreBook", (HttpRequest request) => Answer(() => supplier.PreBook(request.Query)));
            app.MapGet("/1/PostGet/Booking.asmx/Book", (HttpRequest request) => Answer(() => supplier.Book(request.Query)));
            app.MapGet("/1/PostGet/Booking.asmx/CancelBooking", (HttpRequest request) => Answer(() => supplier.CancelBooking(request.Query)));
            return app;
        }

        private static IResult Answer(Func<XElement> answer)
        {
            try
            {
                return Results.Text("<?xml version=\"1.0\" encoding=\"utf-8\"?>" + answer().ToString(SaveOptions.DisableFormatting), "text/xml", Encoding.UTF8);
            }
            catch (Exception e)
            {
                return Results.Text("Fitruums.Framework.Exceptions." + e.GetType().Name + ": " + e.Message, "text/plain", Encoding.UTF8);
            }
        }
    }
}
