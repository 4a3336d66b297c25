{
 "deviceName": "Модуль ввода МВ-2",
 "firmwareVersion": "2.0",
 "algorithm": {
  "group": "",
  "name": "",
  "number": "",
  "version": ""
 },
 "catalogues": [
  {
   "name": "Входы",
   "accessRights": "Read",
   "children": [
    {
     "name": "Канал 1",
     "accessRights": "Read",
     "parameters": [
      {
       "kind": "enum",
       "name": "Тип входа 1",
       "accessRights": "Write",
       "modbusInfo": {
        "address": 210,
        "sizeBytes": 2
       },
       "defaultValue": {
        "label": "4–20 мА",
        "value": 1
       },
       "options": [
        {
         "label": "Отключён",
         "value": 0
        },
        {
         "label": "4–20 мА",
         "value": 1
        },
        {
         "label": "0–10 В",
         "value": 2
        }
       ]
      },
      {
       "kind": "float",
       "name": "Нижняя граница 1",
       "accessRights": "Write",
       "modbusInfo": {
        "address": 212,
        "sizeBytes": 4
       },
       "defaultValue": "0",
       "minValue": "-1000",
       "maxValue": "1000"
      },
      {
       "kind": "float",
       "name": "Верхняя граница 1",
       "accessRights": "Write",
       "modbusInfo": {
        "address": 216,
        "sizeBytes": 4
       },
       "defaultValue": "100",
       "minValue": "-1000",
       "maxValue": "1000"
      },
      {
       "kind": "bool",
       "name": "Фильтр 1",
       "accessRights": "ReadWrite",
       "modbusInfo": {
        "address": 220,
        "sizeBytes": 2
       },
       "defaultValue": false
      }
     ]
    },
    {
     "name": "Канал 2",
     "accessRights": "Read",
     "parameters": [
      {
       "kind": "enum",
       "name": "Тип входа 2",
       "accessRights": "Write",
       "modbusInfo": {
        "address": 222,
        "sizeBytes": 2
       },
       "defaultValue": {
        "label": "4–20 мА",
        "value": 1
       },
       "options": [
        {
         "label": "Отключён",
         "value": 0
        },
        {
         "label": "4–20 мА",
         "value": 1
        },
        {
         "label": "0–10 В",
         "value": 2
        }
       ]
      },
      {
       "kind": "float",
       "name": "Нижняя граница 2",
       "accessRights": "Write",
       "modbusInfo": {
        "address": 224,
        "sizeBytes": 4
       },
       "defaultValue": "0",
       "minValue": "-1000",
       "maxValue": "1000"
      },
      {
       "kind": "float",
       "name": "Верхняя граница 2",
       "accessRights": "Write",
       "modbusInfo": {
        "address": 228,
        "sizeBytes": 4
       },
       "defaultValue": "100",
       "minValue": "-1000",
       "maxValue": "1000"
      },
      {
       "kind": "bool",
       "name": "Фильтр 2",
       "accessRights": "ReadWrite",
       "modbusInfo": {
        "address": 232,
        "sizeBytes": 2
       },
       "defaultValue": false
      }
     ]
    }
   ]
  },
  {
   "name": "Сеть",
   "accessRights": "Read",
   "parameters": [
    {
     "kind": "ipAddress",
     "name": "IP-адрес",
     "accessRights": "Write",
     "modbusInfo": {
      "address": 20,
      "sizeBytes": 4
     },
     "defaultValue": "192.168.0.20"
    },
    {
     "kind": "unsigned",
     "name": "Адрес Modbus",
     "accessRights": "ReadWrite",
     "modbusInfo": {
      "address": 28,
      "sizeBytes": 2
     },
     "defaultValue": "1",
     "minValue": "1",
     "maxValue": "247"
    }
   ]
  }
 ]
}