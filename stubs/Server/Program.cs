SolmeVelServer.StubServer.Build(args).Run();
