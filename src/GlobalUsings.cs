// Host namespaces that the module's files name by their last part (BusinessConfig.SimpleProcedure, Exceptions.EPropertyProtectionViolation).
global using BusinessConfig = Quaretix.InShop.BusinessLayer.BusinessConfig;
global using Exceptions = Quaretix.InShop.Misc.Exceptions;
