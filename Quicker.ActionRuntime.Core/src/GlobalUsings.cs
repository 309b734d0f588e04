// The step modules under Modules/Sys name IRuntimeContext without importing its namespace.
global using Quicker.ActionRuntime.Abstractions;
