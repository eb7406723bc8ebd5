global using ClaimQuestResponse = GenericItemResponse;
