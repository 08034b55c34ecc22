// Stand-in for the hotel supplier's XML API (not the supplier): starts SupplierServer, e.g. with --urls http://127.0.0.1:8099.
SupplierApi.SupplierServer.Build(args).Run();
